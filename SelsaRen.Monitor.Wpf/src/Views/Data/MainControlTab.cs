using System.Windows;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
   /// <summary>
   /// A tab of the main control. The header (renamed with a custom tab) and the visibility raise
   /// change notification; the type is set once.
   /// </summary>
   public class MainControlTab : NotifyPropertyChanged
   {
      #region Fields

      private Visibility m_tabVisibility;
      private string m_tabHeader;

      #endregion

      #region Constructors

      public MainControlTab(string tabHeader, MainControlTabType tabType, Visibility visibility)
      {
         TabHeader = tabHeader;
         TabType = tabType;
         // This assignment goes through the property, so it raises a notification even during
         // construction.
         TabVisibility = visibility;
      }

      #endregion

      #region Properties

      public string TabHeader
      {
         get { return m_tabHeader; }
         set
         {
            m_tabHeader = value;
            Notify<string>(() => TabHeader);
         }
      }

      public MainControlTabType TabType { get; set; }

      public Visibility TabVisibility
      {
         get { return m_tabVisibility; }
         set
         {
            m_tabVisibility = value;
            // The notification is raised on every assignment, including when the value does not
            // change.
            Notify<Visibility>(() => TabVisibility);
         }
      }

      #endregion
   }
}
