/*
 * Code-behind for a view that sets itself up again whenever its data context changes. It removes
 * all bindings on the control, then asks the new context to initialize itself.
 */
using SelsaRen.Monitor.Wpf.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;



namespace SelsaRen.Monitor.Wpf.Views
{
  /// <summary>
  /// Interaction logic for QueryWaitsView.xaml
  /// </summary>
  public partial class QueryWaitsView 
  {
    /// <summary>
    /// Default constructor
    /// </summary>
    public QueryWaitsView()
    {
      InitializeComponent();
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      BindingOperations.ClearAllBindings(this);
      // A null context, or one that is not a MonitorViewModelBase, is skipped by the extension.
      DataContext.ModelControlInitialize();
    }

    private void intervalPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }
  }
}
