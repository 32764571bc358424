/*
 * Builds the state for the layout and colors options from the saved application options: a chart
 * size, a threshold color and one numbered entry per metric line color. Chart size is held twice,
 * as a combo box index and as a size, and each setter translates into the other, so setting either
 * keeps the pair in step. The constructor reads the options once, so later changes to them are not
 * seen by an existing instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Data;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Views;
using SelsaRen.Monitor.Wpf.Views.Data;
using SelsaRen.Monitor.Wpf.Views.Data.Enums;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the Layout and Colors Options.
    /// </summary>
    public class LayoutAndColorsViewModel : MonitorViewModelBase
    {
        /// <summary>
        /// Combo box items generated from the ChartSize enum; the setter stores a new list without
        /// raising a change notice, so bound controls are not told of the swap.
        /// </summary>
        private IEnumerable<EnumMemberViewModel> m_chartSizeList = EnumDataSource.FromType<ChartSize>();
        /// <summary>
        /// Combo box index, 0 to 2 for the known sizes; it starts at 0 as the int default.
        /// </summary>
        private int m_selectedChartSizeValue;
        /// <summary>
        /// Size paired with the index: 0, 75 or 150 for the known indexes.
        /// </summary>
        private double m_selectedChartSize;
        private Color m_chartThresholdColor;
        private ObservableCollection<MetricLineColor> m_metricLineColorList;

        /// <summary>
        ///  Initialize new instance of <see cref="LayoutAndColorsViewModel"></see>
        /// </summary>
        public LayoutAndColorsViewModel()
        {
            // The chart size and threshold color are read here, and the metric line list is then
            // filled from the same options instance.
            LoadOptionsData();

            InitializeMetricLineList();
        }

        /// <summary>
        /// LayoutAndColorsView Chart Size ComboBox list values.
        /// </summary>
        public IEnumerable<EnumMemberViewModel> ChartSizeList
        {
            get
            {
                return m_chartSizeList;
            }

            set
            {
                m_chartSizeList = value;
            }
        }

        /// <summary>
        /// LayoutAndColorsView Chart Size ComboBox selected
        /// <see cref="SelsaRen.Monitor.Wpf.Views.Data.Enums.ChartSize"></see> value.
        /// </summary>
        public int SelectedChartSizeValue
        {
            get
            {
                return m_selectedChartSizeValue;
            }
            set
            {
                // Only a changed index updates the size and raises a notice; setting the same
                // index leaves m_selectedChartSize as it is, even if it holds a size outside the
                // three known ones.
                if (m_selectedChartSizeValue != value)
                {
                    m_selectedChartSizeValue = value;

                    // Index to size: 0 gives 0, 1 gives 75, 2 gives 150, and any other index gives
                    // 1. The backing field is written directly, so no notice is raised for
                    // SelectedChartSize itself.
                    switch (m_selectedChartSizeValue)
                    {
                        case 0:
                            m_selectedChartSize = 0d;
                            break;
                        case 1:
                            m_selectedChartSize = 75d;
                            break;
                        case 2:
                            m_selectedChartSize = 150d;
                            break;
                        default:
                            m_selectedChartSize = 1d;
                            break;
                    }

                    RaisePropertyChanged(() => SelectedChartSizeValue);
                }
            }
        }

        /// <summary>
        /// LayoutAndColorsView Chart Size selected <see cref="System.Double"></see> value.
        /// </summary>
        public double SelectedChartSize
        {
            get
            {
                return m_selectedChartSize;
            }
            set
            {
                // Example: setting 75 while the index is 0 stores 75, then sets the index to 1,
                // whose setter writes 75 again and raises a notice. Setting 100 maps to index 0,
                // so if the index was already 0 the size stays 100, but if it was 1 the index
                // setter overwrites the size with 0.
                if (m_selectedChartSize != value)
                {
                    m_selectedChartSize = value;

                    // Only exact values 0, 75 and 150 select their own index; every other size
                    // falls back to index 0.
                    if (m_selectedChartSize == 0d) SelectedChartSizeValue = 0;
                    else if (m_selectedChartSize == 75d) SelectedChartSizeValue = 1;
                    else if (m_selectedChartSize == 150d) SelectedChartSizeValue = 2;
                    else SelectedChartSizeValue = 0;
                }
            }
        }

        /// <summary>
        /// LayoutAndColorsView chart threshold color selected <see cref="Color"></see> value.
        /// </summary>
        public Color ChartThresholdColor
        {
            get
            {
                return m_chartThresholdColor;
            }
            set
            {
                m_chartThresholdColor = value;
                RaisePropertyChanged(() => ChartThresholdColor);
            }
        }

        /// <summary>
        /// List of metric line color <see cref="ObservableCollection"></see> list.
        /// </summary>
        public ObservableCollection<MetricLineColor> MetricLineColorList
        {
            get
            {
                return m_metricLineColorList;
            }
            set
            {
                m_metricLineColorList = value;
                RaisePropertyChanged(() => MetricLineColorList);
            }
        }

        /// <summary>
        /// Load all saved application options when the LayoutAndColors ViewModel object is created.
        /// </summary>
        private void LoadOptionsData()
        {
            // Assigning through the SelectedChartSize setter derives the combo box index from the
            // saved size; a saved size of 0 equals the initial field value and so changes nothing
            // and raises no notice.
            SelectedChartSize = ApplicationOptions.Instance.LayoutOptions.ChartSize;
            ChartThresholdColor = ApplicationOptions.Instance.LayoutOptions.ChartThresholdColor;
        }

        /// <summary>
        /// Initialize metric line color list element.
        /// </summary>
        private void InitializeMetricLineList()
        {
            MetricLineColorList = new ObservableCollection<MetricLineColor>();

            // One entry per saved metric color, labelled by its 1-based position: three colors
            // give the labels 1., 2. and 3.
            for (int i = 0; i < ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList.Count; i++)
            {
                // Color is a value type, so each entry holds a copy, and editing an entry's color
                // leaves the saved options list unchanged.
                MetricLineColorList.Add(
                    new MetricLineColor
                    {
                        MetricLine = (i + 1).ToString() + ".",
                        ChartMetricColor = ApplicationOptions.Instance.LayoutOptions.ChartMetricColorList[i]
                    });
            }
        }
    }

    /// <summary>
    /// Represents metric line color list element.
    /// </summary>
    public class MetricLineColor : NotifyPropertyChanged
    {
        private string m_metricLine;
        private Color m_chartMetricColor;

        /// <summary>
        /// List element metric line number label.
        /// </summary>
        public string MetricLine
        {
            get
            {
                return m_metricLine;
            }
            // No change notice is raised here, unlike ChartMetricColor; InitializeMetricLineList
            // sets the label once, in the object initializer.
            set
            {
                m_metricLine = value;
            }
        }

        /// <summary>
        /// List element metric line color.
        /// </summary>
        public Color ChartMetricColor
        {
            get
            {
                return m_chartMetricColor;
            }
            set
            {
                m_chartMetricColor = value;
                Notify<Color>(() => ChartMetricColor);
            }
        }
    }
}
