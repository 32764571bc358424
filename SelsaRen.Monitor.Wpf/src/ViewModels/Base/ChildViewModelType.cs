namespace SelsaRen.Monitor.Wpf.ViewModels.Base
{
    /// <summary>
    /// the type of the content shown on the child window
    /// </summary>
    public enum ChildViewModelType
    {
        /// <summary>
        /// Kind of content a child window shows.
        /// </summary>
        ChartViewModel
    }
} //end namespace
