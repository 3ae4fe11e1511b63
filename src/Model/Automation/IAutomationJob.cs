namespace SelteRo.Common2.Model.Automation
{
    /// <summary>
    /// An automation job, as the automation plugin reports it.
    /// </summary>
    public interface IAutomationJob
    {
        string Name { get; }
    }

    /// <summary>
    /// Extra job data of newer automation plugins, checked for with a type test in SchedulerJobExtensions.
    /// </summary>
    public interface IAutomationJobEx
    {
        bool IsSystem { get; }
    }
}
