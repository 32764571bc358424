/*
 * Holds one alert action of a profile for binding: its type, text, enabled state and order.
 * Setting ActionText or Enabled fires AlertActionDataChanged, then marks the action modified and
 * raises notifications, while ActionType, OrderNumber, ProfileId and Id notify nothing.
 * ActionDescription joins a localized label for the type with a shortened first line of the text.
 */
using System;
using System.Linq;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Shared.CRD.Types;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
   public  class AlertActionData : NotifyPropertyChanged
   {
       public Guid Id { get; set; }

       public AlertActionType ActionType { get; set; }
       public string ActionTypeInfo
       {
           get
           {
               // Any type other than ExecuteSQL is labelled as a command.
               switch (ActionType)
               {
                   case AlertActionType.ExecuteSQL:
                       return GuiStrings.ExecuteSql;
                   default:
                       return GuiStrings.ExecuteCommand;
               }
           }
       }

       private string m_actionText;
       private bool m_enabled;
       private bool m_modified;

       /// <summary>
       /// The event will be published only if is subscribing.
       /// </summary>
       public event AlertActionDataChangedDelegate AlertActionDataChanged;
       public delegate void AlertActionDataChangedDelegate();

       [Required(ErrorMessageResourceName = "TextIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
       public string ActionText
       {
           get { return m_actionText; }
           set
           {
               m_actionText = value;
               // The null check skips the event when nothing is subscribed, since invoking a null
               // delegate would throw.
               if (AlertActionDataChanged != null)
               {
                   AlertActionDataChanged();
               }
               Modified = true;
               Notify(() => ActionText);
               // ActionDescription is derived from the text, so it is refreshed here too.
               Notify(() => ActionDescription);
           }
       }
       public string ActionDescription
       {
           get
           {
               return ActionType == SelsaRen.Monitor.Shared.CRD.Types.AlertActionType.ExecuteSQL ? 
                   GuiStrings.ExecuteSql + " " + GetShortActionText() : 
                   GuiStrings.ExecuteCommand + " " + GetShortActionText();
           }
       }

       /// <summary>
       /// Keeps only the first line and cuts it to 65 characters; e.g. a 70-character single line
       /// becomes its first 65 characters plus "...", while a 66-character line is kept whole.
       /// Multi-line text always gets "..." even when its first line is short.
       /// </summary>
       private string GetShortActionText()
       {
           if (m_actionText == null) { return string.Empty; }
           if (m_actionText.Contains(Environment.NewLine))
           {
               var firstString = m_actionText.Substring(0, m_actionText.IndexOf(Environment.NewLine));
               if (firstString.Count() > 66)
               {
                   firstString = firstString.Substring(0, 65);
               }

               return string.Format("{0}...", firstString);
           }

           //if the message is too long its truncated
           return m_actionText.Count() > 66 ? 
               string.Format("{0}...", m_actionText.Substring(0, 65)) 
               : m_actionText;
       }

       public int OrderNumber { get; set; }

       public bool Enabled
       {
           get { return m_enabled; }
           set
           {
               m_enabled = value;
               if (AlertActionDataChanged != null)
               {
                   AlertActionDataChanged();
               }
               // Setting Enabled marks the action modified even if the value is unchanged.
               Modified = true;
               Notify(() => Enabled);
           }
       }

       public Guid ProfileId { get; set; }

       public bool Modified
       {
           get { return m_modified; }
           set
           {
               m_modified = value;
               Notify(() => Modified);
           }
       }
   }
}
