/*
 * Fluent builder for PagamoTaskExecuter. The constructor already adds the component to the given
 * GameObject, the setters configure it, and Build returns that same component.
 */
using UnityEngine;

public class PagamoTaskExecuterBuilder
{
    private readonly PagamoTaskExecuter _pagamoTaskExecuter;

    public PagamoTaskExecuterBuilder(GameObject go)
    {
        // Each builder adds a new component, even if Build is never called.
        _pagamoTaskExecuter = go.AddComponent<PagamoTaskExecuter>();
    }

    public PagamoTaskExecuterBuilder SetShowLoadingProgressModal(bool isShow)
    {
        _pagamoTaskExecuter.ShowLoadingProgressModal = isShow;
        return this;
    }

    public PagamoTaskExecuterBuilder BindOnExecutionCompleteListener(PagamoTaskExecuter.OnExecutionComplete
        onExecutionComplete)
    {
        _pagamoTaskExecuter.AddOnExecutionCompleteListener(onExecutionComplete);
        return this;
    }

    public PagamoTaskExecuter Build()
    {
        return _pagamoTaskExecuter;
    }
}
