namespace dalteto.copilot.v2.service
{
}
