/*
 * Draws each cell's voltage as a stacked column with a text label above it. UpdateCellView
 * rebuilds two series from a voltage buffer and a balancing bitmask. A cell that is not balancing
 * is one column in voltagesNoBal. A balancing cell is split into a base in voltagesNoBal plus an
 * excess in voltagesBal on top, so each stack's top is the cell voltage. The 16 labels are
 * configured in the constructor and anchored on each update; after every chart paint,
 * Chart_PostPaint moves them above their stacks. SetMinMax sets the voltage axis range and Clear
 * empties the chart.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Collections.Generic;
using System.Drawing;

namespace CellViewComponent
{
    /// <summary>
    /// Interaction logic for CellView.xaml
    /// </summary>
    public partial class CellView : UserControl
    {
        private double voltagePercentOfAxis;
        /// <summary>
        /// Scratch values in chart pixel coordinates, recomputed on each paint by Chart_PostPaint;
        /// pixel Y grows downward, so the axis minimum has the larger pixel value.
        /// </summary>
        private double voltagePixelPosition;
        private double minPixelPosition;
        private double maxPixelPosition;
        /// <summary>
        /// The last range stored by SetMinMax; it is static, so every CellView instance shares it,
        /// and it is 0 until the first call.
        /// </summary>
        static double oldMinChartValue;
        static double oldmaxChartValue;

        /// <summary>
        /// One label per possible cell, with index i used for cell i + 1; 16 is the most cells
        /// UpdateCellView accepts and the width of its UInt16 balancing mask.
        /// </summary>
        List<System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation> CellVoltageTexts = new List<System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation>
                { new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),
                  new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),
                  new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),
                  new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),
                  new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation(),
                  new System.Windows.Forms.DataVisualization.Charting.RectangleAnnotation()};

        public CellView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, which creates chartBatVoltage, the chartArea1
            // area and the two series that this method looks up by name.
            SetupChartProperties();
        }

        /// <summary>
        /// Hooks Chart_PostPaint so labels are repositioned after every redraw, applies the axis
        /// and series styling, and adds the 16 labels to the chart's annotations in cell order.
        /// </summary>
        private void SetupChartProperties()
        {
            this.chartBatVoltage.PostPaint += Chart_PostPaint;
            this.chartBatVoltage.BorderlineColor = System.Drawing.Color.Black;
            //
            // chartArea1
            //
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.Interval = 1;
            // With a minimum of 0.5, an interval of 1 and an offset of 0.5, X labels fall on the
            // whole cell numbers 1, 2, 3, where the columns are centered.
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.IntervalOffset = 0.5;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.LabelStyle.IsEndLabelVisible = false;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.MajorGrid.Enabled = false;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.MajorGrid.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Auto;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.MajorTickMark.LineColor = System.Drawing.Color.White;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.LabelStyle.Format = "";
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.Minimum = 0.5;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.IsMarginVisible = true;
            // The default voltage axis runs from 0 to 5 V, with labelled major lines every 0.2 V
            // and dashed minor lines every 0.1 V; SetMinMax replaces Minimum and Maximum later.
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Interval = 0.2;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.IntervalOffsetType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.LabelStyle.Format = "{0.0} V";
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MajorGrid.Interval = 0.2;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MajorGrid.LineColor = System.Drawing.Color.DarkGray;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MajorTickMark.LineColor = System.Drawing.Color.White;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Maximum = 5;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Minimum = 0;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MinorGrid.Enabled = true;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MinorGrid.Interval = 0.1;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MinorGrid.LineColor = System.Drawing.Color.Gainsboro;
            this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.MinorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dash;
            //
            // voltagesNoBal
            //
            this.chartBatVoltage.Series["voltagesNoBal"].BorderColor = System.Drawing.Color.FromArgb(105, 138, 197);
            this.chartBatVoltage.Series["voltagesNoBal"].BorderWidth = 2;
            this.chartBatVoltage.Series["voltagesNoBal"].ChartArea = "chartArea1";
            this.chartBatVoltage.Series["voltagesNoBal"].Color = System.Drawing.Color.FromArgb(145, 165, 215);
            // Because both series are StackedColumn and DrawSideBySide is off, there is one column
            // per cell, and the voltagesBal point is drawn on top of the voltagesNoBal point at
            // the same X.
            this.chartBatVoltage.Series["voltagesNoBal"].CustomProperties = "DrawSideBySide=False, EmptyPointValue=Zero, LabelStyle=Top";
            this.chartBatVoltage.Series["voltagesNoBal"].EmptyPointStyle.Color = System.Drawing.Color.FromArgb(255, 128, 128);
            this.chartBatVoltage.Series["voltagesNoBal"].Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartBatVoltage.Series["voltagesNoBal"].IsVisibleInLegend = false;
            this.chartBatVoltage.Series["voltagesNoBal"].MarkerBorderWidth = 3;
            this.chartBatVoltage.Series["voltagesNoBal"].SmartLabelStyle.MaxMovingDistance = 15;
            this.chartBatVoltage.Series["voltagesNoBal"].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedColumn;
            // Color and BorderWidth are assigned a second time here; the later values, a solid
            // fill with no border, are the ones that take effect.
            this.chartBatVoltage.Series["voltagesNoBal"].Color = System.Drawing.Color.FromArgb(255, 0, 105, 191);
            this.chartBatVoltage.Series["voltagesNoBal"].BorderWidth = 0;
            //
            // voltagesBal
            //
            this.chartBatVoltage.Series["voltagesBal"].BorderColor = System.Drawing.Color.FromArgb(105, 138, 197);
            this.chartBatVoltage.Series["voltagesBal"].BorderWidth = 2;
            this.chartBatVoltage.Series["voltagesBal"].ChartArea = "chartArea1";
            this.chartBatVoltage.Series["voltagesBal"].Color = System.Drawing.Color.FromArgb(145, 165, 215);
            this.chartBatVoltage.Series["voltagesBal"].CustomProperties = "DrawSideBySide=False, EmptyPointValue=Zero, LabelStyle=Top";
            this.chartBatVoltage.Series["voltagesBal"].EmptyPointStyle.Color = System.Drawing.Color.FromArgb(255, 128, 128);
            this.chartBatVoltage.Series["voltagesBal"].Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chartBatVoltage.Series["voltagesBal"].IsVisibleInLegend = false;
            this.chartBatVoltage.Series["voltagesBal"].Label = "";
            this.chartBatVoltage.Series["voltagesBal"].IsValueShownAsLabel = false;
            this.chartBatVoltage.Series["voltagesBal"].MarkerBorderWidth = 3;
            this.chartBatVoltage.Series["voltagesBal"].SmartLabelStyle.MaxMovingDistance = 15;
            this.chartBatVoltage.Series["voltagesBal"].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.StackedColumn;
            // The later values give this upper segment an orange fill with no border, so the part
            // above the balance target stands out from the base.
            this.chartBatVoltage.Series["voltagesBal"].Color = System.Drawing.Color.FromArgb(255, 245, 127, 17);
            this.chartBatVoltage.Series["voltagesBal"].BorderWidth = 0;
            this.chartBatVoltage.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.All;
            this.chartBatVoltage.TextAntiAliasingQuality = System.Windows.Forms.DataVisualization.Charting.TextAntiAliasingQuality.High;

            // populate voltage labels
            for (int i = 0; i < 16; i++)
            {
                // Each label gets a name from cellVoltageText1 to cellVoltageText16,
                // bottom-centered text on white at alpha 150 of 255, and empty text until
                // UpdateCellView fills it.
                this.CellVoltageTexts[i].AllowMoving = false;
                this.CellVoltageTexts[i].Name = "cellVoltageText" + (i + 1).ToString();
                this.CellVoltageTexts[i].Alignment = System.Drawing.ContentAlignment.BottomCenter;
                this.CellVoltageTexts[i].Text = "";
                this.CellVoltageTexts[i].ForeColor = System.Drawing.Color.Black; ;
                this.CellVoltageTexts[i].BackColor = System.Drawing.Color.FromArgb(150, System.Drawing.Color.White); // semi transparent
                this.CellVoltageTexts[i].LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.NotSet;
                this.CellVoltageTexts[i].SendToBack();
                this.CellVoltageTexts[i].Font = new Font("Arial", 8);
                this.CellVoltageTexts[i].SmartLabelStyle.IsOverlappedHidden = false;
                // Adding the labels in index order lets UpdateCellView and Chart_PostPaint treat
                // chart annotation i as the label for cell i + 1.
                this.chartBatVoltage.Annotations.Add(CellVoltageTexts[i]);
            }
        }

        /// <summary>
        /// Rebuilds both series from cellBuffer[0] through cellBuffer[cellCount - 1]; bit i of
        /// balancingFlags marks cell i + 1 as balancing. If cellCount is outside 4 to 16, the chart
        /// is left with no points and the label text is unchanged. The method returns true in every
        /// case.
        /// </summary>
        public bool UpdateCellView(
            ref float[] cellBuffer, 
            UInt16 cellCount, 
            UInt16 balancingFlags, 
            float balanceToVoltage)
        {

            double cellVoltage = 0;
            double cellVoltageDisplay = 0;
            // This is the smallest balancing segment that is drawn: 1/50 of the Y range, which is
            // 0.1 V on the default 0 to 5 V axis and 0.04 V on a 1 to 3 V axis.
            double minDisplayLimit = (chartBatVoltage.ChartAreas["chartArea1"].AxisY.Maximum - chartBatVoltage.ChartAreas["chartArea1"].AxisY.Minimum) / 50;

            // Clearing first makes each point's index equal to its cell index, and the Points[i]
            // lookups below depend on that.
            this.chartBatVoltage.Series["voltagesNoBal"].Points.Clear();
            this.chartBatVoltage.Series["voltagesBal"].Points.Clear();

            if (cellCount <= 16 && cellCount >= 4)
            {
                UInt16 i = 0;
                for (; i < cellCount; i++)
                {
                    cellVoltage = cellBuffer[i];
                    // A balancing cell is drawn as a base at balanceToVoltage plus the excess
                    // above that base in voltagesBal.
                    if ((((balancingFlags >> i) & 1) == 1) == true)
                    {
                        cellVoltageDisplay = cellVoltage - balanceToVoltage;
                        float cellBase = balanceToVoltage;
                        // Keeps the excess segment visible. Example on a 0 to 5 V axis: a cell at
                        // 3.300 V with a 3.250 V target gives 0.050, which is raised to 0.1, so
                        // the base becomes 3.200 and the stack still tops at 3.300. A cell below
                        // the target, such as 3.200, is also raised to 0.1 over a 3.100 base.
                        if (cellVoltageDisplay < minDisplayLimit)
                        {
                            cellVoltageDisplay = (float)minDisplayLimit;
                            // Only this cell's base is lowered; later balancing cells keep the
                            // target.
                            cellBase = (float)(cellVoltage - cellVoltageDisplay);
                        }

                        this.chartBatVoltage.Series["voltagesNoBal"].Points.AddXY(i + 1, cellBase);
                        this.chartBatVoltage.Series["voltagesBal"].Points.AddXY(i + 1, cellVoltageDisplay);
                        // The label is anchored to this cell's upper segment, and Chart_PostPaint
                        // sets its height afterwards.
                        this.chartBatVoltage.Annotations[i].AnchorDataPoint = chartBatVoltage.Series["voltagesBal"].Points[i];
                        // The label shows the full cell voltage to three decimals, with the
                        // current culture's separators; for example, 3.3 becomes 3.300.
                        CellVoltageTexts[i].Text = cellVoltage.ToString("N3");
                        // Subtracting half the label width centers the label over column i + 1.
                        this.chartBatVoltage.Annotations[i].X = (i + 1) - this.chartBatVoltage.Annotations[i].Width / 2;
                    }
                    else
                    {
                        this.chartBatVoltage.Series["voltagesNoBal"].Points.AddXY(i + 1, cellVoltage);
                        // A zero point keeps one point per cell in both series, so Chart_PostPaint
                        // can add the two series by index.
                        this.chartBatVoltage.Series["voltagesBal"].Points.AddXY(i + 1, 0);
                        this.chartBatVoltage.Annotations[i].AnchorDataPoint = chartBatVoltage.Series["voltagesNoBal"].Points[i];
                        CellVoltageTexts[i].Text = cellVoltage.ToString("N3");
                        this.chartBatVoltage.Annotations[i].X = (i + 1) - this.chartBatVoltage.Annotations[i].Width / 2;
                    }
                }
                // After the loop, i equals cellCount. For example, 12 cells give a maximum of
                // 12.5, so the last column has the same width as the others.
                this.chartBatVoltage.ChartAreas["chartArea1"].AxisX.Maximum = 0.5 + i;
            }

            return true;
        }

        /// <summary>
        /// Removes all points and blanks all 16 labels but keeps the axis range; the next paint
        /// then finds no points and moves every label to the bottom of the plot.
        /// </summary>
        public bool Clear()
        {
            this.chartBatVoltage.Series["voltagesNoBal"].Points.Clear();
            this.chartBatVoltage.Series["voltagesBal"].Points.Clear();
            for (int i = 0; i < 16; i++)
            {
                CellVoltageTexts[i].Text = "";
            }
            return true;
        }

        /// <summary>
        /// Sets the Y axis range, which also changes the minimum segment height that UpdateCellView
        /// computes. Example: a first call of (0.8, 4.2) gives an axis from 1 to 4.2 V.
        /// </summary>
        public bool SetMinMax(double min, double max)
        {
            // The 1 V floor and 5 V ceiling are applied only when min or max differs from the
            // stored pair.
            if (oldMinChartValue != min || oldmaxChartValue != max)
            {
                if (min < 1)
                    min = 1;    // don't go too low
                if (max > 5)
                    max = 5;    // don't go too high
            }
            if (this.chartBatVoltage.Series["voltagesNoBal"].Points.Count > 0)
            {
                var nonBalancedMin = this.chartBatVoltage.Series["voltagesNoBal"].Points.FindMinByValue().YValues[0];
                var balancedMin = this.chartBatVoltage.Series["voltagesBal"].Points.FindMinByValue().YValues[0];
                this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Minimum = min;
                this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Maximum = max;
            }
            else
            {
                this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Minimum = min;
                this.chartBatVoltage.ChartAreas["chartArea1"].AxisY.Maximum = max;
            }
            // Because the pair is stored in static fields, the comparison above sees the last
            // range set by any CellView.
            oldMinChartValue = min;
            oldmaxChartValue = max;
            return true;
        }

        /// <summary>
        /// After every paint, sets each label's Y so it sits 20 pixels above the top of its stack,
        /// held between the top limit and 20 pixels above the axis minimum.
        /// </summary>
        void Chart_PostPaint(object sender, System.Windows.Forms.DataVisualization.Charting.ChartPaintEventArgs e)
        {
            var chart = sender as System.Windows.Forms.DataVisualization.Charting.Chart;
            var axis = chartBatVoltage.ChartAreas["chartArea1"].AxisY;

            double sumOfPoints;
            double newAnnotationValue;
            int i = 0;
            try
            {
                // Pixel Y grows downward, so minPixelPosition, the bottom of the plot, is larger
                // than maxPixelPosition, the top.
                this.minPixelPosition = axis.ValueToPixelPosition(axis.Minimum);
                this.maxPixelPosition = axis.ValueToPixelPosition(axis.Maximum);
                // The top limit sits 10 pixels above the plot, once for all labels.
                if (this.maxPixelPosition > 10)
                    this.maxPixelPosition -= 10;
                if (chart.Series["voltagesBal"].Points.Count > 0)
                {
                    // calculate the sum of the bal and no bal voltages to determine the point position
                    for (i = 0; i < chart.Series["voltagesBal"].Points.Count; i++)
                    {
                        if (chart.Annotations.Count > i)
                        {
                            // The two segments always sum to the cell voltage, so this sum is the
                            // pixel height of the stack top.
                            sumOfPoints = chart.Series["voltagesBal"].Points[i].YValues[0]
                                + chart.Series["voltagesNoBal"].Points[i].YValues[0];
                            this.voltagePixelPosition = axis.ValueToPixelPosition(sumOfPoints);
                            this.voltagePixelPosition -= 20;
                            // Example with the axis minimum at pixel 300 and the maximum at pixel
                            // 40: the top limit becomes 30 and the bottom limit 280. A stack top
                            // at 35 moves to 15 and is held at 30. A stack at 295 moves to 275 and
                            // stays there. A stack below the axis minimum is held at 280.
                            if (this.voltagePixelPosition < this.maxPixelPosition)
                                this.voltagePixelPosition = this.maxPixelPosition;
                            else if (this.voltagePixelPosition > this.minPixelPosition - 20)   // shouldn't go lower than zero
                                this.voltagePixelPosition = this.minPixelPosition - 20;

                            newAnnotationValue = axis.PixelPositionToValue(this.voltagePixelPosition);
                            chart.Annotations[i].Y = newAnnotationValue;
                        }
                    }
                    // Labels past the last point are blanked; for example, cells 13 to 16 are
                    // blanked when 12 cells are shown.
                    for (; i < 16; i++)
                    {
                        CellVoltageTexts[i].Text = "";
                    }
                }
                else
                {
                    // With no points to follow, every annotation is placed 20 pixels above the
                    // axis minimum.
                    for (i = 0; i < chart.Annotations.Count; i++)
                    {
                        // Hide the cell voltages from the graph
                        chart.Annotations[i].Y = axis.PixelPositionToValue(minPixelPosition - 20);
                    }
                }
            }
            catch { }   // go idle if there is a problem drawing the larger window
        }

        /// <summary>
        /// Truncates the new WPF size to whole pixels for the chart; for example, 640.7 becomes
        /// 640.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            chartBatVoltage.Width = (int)e.NewSize.Width;
            chartBatVoltage.Height = (int)e.NewSize.Height;
        }
    }
}
