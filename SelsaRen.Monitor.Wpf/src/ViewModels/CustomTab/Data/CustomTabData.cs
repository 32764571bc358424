/*
 * Carries one custom tab's settings for serialization: its name, a string-to-string layout
 * dictionary, the chart data it shows and whether it is hidden. Fields start non-null, so an
 * instance built by the parameterless constructor has an empty name, layout and content.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.ViewModels.Charts;

namespace SelsaRen.Monitor.Wpf.ViewModels.CustomTab.Data
{
    [Serializable()]
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class CustomTabData
    {
        public CustomTabData()
        {
        }

        public CustomTabData(string tabName, List<ChartViewModelData> tabContent, SerializableDictionary<string, string> tabLayout = null)
        {
            TabName = tabName;
            // A null layout argument is replaced by an empty dictionary; a null tabContent is
            // stored as given.
            TabLayout = tabLayout == null ? new SerializableDictionary<string, string>() : tabLayout;
            TabContent = tabContent;
        }

        public string TabName
        {
            get { return m_tabName; }
            set { m_tabName = value; }
        }
        public SerializableDictionary<string, string> TabLayout
        {
            get { return m_tabLayout; }
            set { m_tabLayout = value; }
        }

        public List<ChartViewModelData> TabContent
        {
            get { return m_tabContent; }
            set { m_tabContent = value; }
        }
        public bool IsTabHidden
        {
            get { return m_isTabHidden; }
            set { m_isTabHidden = value; }
        }
        /// <summary>
        /// Tabs are visible unless IsTabHidden is set.
        /// </summary>
        private bool m_isTabHidden = false;
        private string m_tabName = string.Empty;
        private SerializableDictionary<string, string> m_tabLayout = new SerializableDictionary<string, string>();
        private List<ChartViewModelData> m_tabContent = new List<ChartViewModelData>();
    }
}
