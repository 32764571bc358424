/*
 * Holds one ribbon button's title, ImageUrl string, selection state and RibbonButtonItemType. Only
 * IsSelected raises a change notification, on every assignment. The constructor's assignment of
 * IsSelected therefore raises one notification before Type is set.
 */
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
   public class RibbonButtonItem : NotifyPropertyChanged
   {
      #region Fields

      private bool m_isSelected;

      #endregion

      #region Constructors

      public RibbonButtonItem(string title, string imageUrl, bool isSelected, RibbonButtonItemType type)
      {
         Title = title;
         ImageUrl = imageUrl;
         IsSelected = isSelected;
         Type = type;
      }

      #endregion

      #region Properties

      public string Title { get; set; }

      public string ImageUrl { get; set; }

      public bool IsSelected
      {
         get { return m_isSelected; }
         set
         {
            m_isSelected = value;
            Notify<bool>(() => IsSelected);
         }
      }

      public RibbonButtonItemType Type { get; set; }

      #endregion
   }
}
