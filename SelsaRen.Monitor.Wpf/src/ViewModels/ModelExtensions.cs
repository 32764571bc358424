
namespace SelsaRen.Monitor.Wpf.ViewModels
{
  /// <summary>
  /// For extending default UserControl functionality
  /// </summary>
  public static class ModelExtensions
  {
      /// <summary>
      /// For binding only on UserControls which have DataContext of type ViewModelBase
      /// </summary>
      /// <param name="dataContext"></param>
      public static void ModelControlInitialize(this object dataContext)
      {
          // Ignores null and any data context that is not a MonitorViewModelBase.
          if (dataContext != null && dataContext is MonitorViewModelBase)
          {
              ((MonitorViewModelBase)dataContext).ControlInitialize();
          }
      }
  }
}
