/// <summary>
/// Starts the partner in the created AI state.
/// </summary>
public class PartnerAi : PartnerAI.IPartnerAi
{
    public override void SetStartedPartnerAi()
    {
        ChangeAiState(new PartnerAI.CreatedAIState());
    }
}
