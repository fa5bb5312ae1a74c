using System;
using System.Collections.Generic;
using System.Drawing;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Control
{
    /// <summary>
    /// What the plot plugin (007) asks of a plot region: the kind of plot to start with, the
    /// animation over one variable of the formula (frames computed with that variable set to each
    /// of a row of values, stepped by a shared timer), and the pictures for export; and the wheel
    /// zoom the worksheet gives it.
    /// </summary>
    public partial class PlotRegion
    {
        /// <summary>
        /// The values the animation variable takes, one frame each: 0, 1, ..., 20. (A negative
        /// number would reach the evaluator as a sign, an operator, and operators go through the
        /// hidden strings.)
        /// </summary>
        const double FirstFrameValue = 0;
        const double FrameValueStep = 1;
        const int FrameCount = 21;

        /// <summary>
        /// The timer that steps every animated plot region. Interval 50 gives 20 ticks per second;
        /// the plugin counts them in <see cref="counter"/>. A Windows Forms timer raises Tick on the
        /// thread that runs the message loop, so frames are shown and export status is delivered
        /// on the UI thread.
        /// </summary>
        public static System.Windows.Forms.Timer et = CreateTimer();
        /// <summary>The tick within the current second (0 .. 1000 / et.Interval - 1).</summary>
        public static int counter;
        /// <summary>While on, each step of an animated 3D plot also turns the view a little.</summary>
        public static bool autoRotation;
        /// <summary>While on, animations step backwards through their frames.</summary>
        public static bool autoScroll;
        /// <summary>
        /// Raised on the UI thread with the status of an export (the file written, or the reason it
        /// failed), for the host's status bar.
        /// </summary>
        public static event StatusEventHandler StatusChanged;

        /// <summary>Status reports from export threads, waiting for the next tick.</summary>
        static readonly Queue<KeyValuePair<RegionBase, string>> statusQueue = new Queue<KeyValuePair<RegionBase, string>>();

        /// <summary>The frames of a 2D animation, one per value of the animation variable.</summary>
        public Vertex2D[][][] CuttingPlanesAngleA = new Vertex2D[0][][];
        /// <summary>The frames of a 3D animation, one per value of the animation variable.</summary>
        public Vertex3D[][][,] CuttingPlanesAngleB = new Vertex3D[0][][,];
        /// <summary>The index of the frame on the canvas.</summary>
        public int frames;

        int animation = -1;
        string animationVariable;
        int speed = 10;

        static System.Windows.Forms.Timer CreateTimer()
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += new EventHandler(DeliverStatus);
            timer.Start();
            return timer;
        }

        /// <summary>Pause ([156]): while on, the animation holds its frame.</summary>
        public bool ShowAttributes { get; set; }

        /// <summary>Freeze ([530]): while on, a recalculation keeps the frames already computed.</summary>
        public bool Reflection { get; set; }

        /// <summary>Animation speed in frames per second (at most the 20 ticks of the timer).</summary>
        public int delayTime
        {
            get { return speed; }
            set { speed = value < 1 ? 1 : value; }
        }

        /// <summary>
        /// -1: stopped; 0 (PlotType.Plot2D): runs through the frames once; 1 (PlotType.Plot3D):
        /// loops. A running region steps on the ticks of <see cref="et"/>.
        /// </summary>
        public int animationType
        {
            get { return animation; }
            set
            {
                // Each region is hooked to the timer at most once, and only while it runs.
                if (animation == -1 && value != -1)
                    et.Tick += new EventHandler(Animate);
                else if (animation != -1 && value == -1)
                    et.Tick -= new EventHandler(Animate);
                animation = value;
            }
        }

        /// <summary>
        /// The variable the animation runs over; null plots the formula as it is. Setting it
        /// recalculates the region, which computes the frames.
        /// </summary>
        public string userFunction
        {
            get { return animationVariable; }
            set
            {
                animationVariable = value;
                frames = 0;
                CuttingPlanesAngleA = new Vertex2D[0][][];
                CuttingPlanesAngleB = new Vertex3D[0][][,];
                EvaluateClick();
            }
        }

        /// <summary>
        /// The variables of the formula an animation can run over: every name in it except the
        /// plot's own x (and y in 3D).
        /// </summary>
        public List<string> formulas
        {
            get
            {
                List<string> result = new List<string>();
                foreach (Term term in this.math.Terms)
                {
                    if (term.Type != TermType.Operand || string.IsNullOrEmpty(term.Text) || !char.IsLetter(term.Text[0]))
                        continue;
                    if (term.Text == Variables.variable_x.Text || (ren.PType == PlotType.Plot3D && term.Text == Variables.variable_y.Text))
                        continue;
                    if (!result.Contains(term.Text))
                        result.Add(term.Text);
                }
                return result;
            }
        }

        public PlotType CurrentPlotType { get { return ren.PType; } }

        /// <summary>The canvas the plot is drawn on.</summary>
        public Renderer GetCanvas()
        {
            return ren;
        }

        /// <summary>The region as it is drawn now (formula and canvas), on white.</summary>
        public Image DrawToBitmap()
        {
            return GetImage();
        }

        /// <summary>The plugin's commands: "plotter" starts a 2D plot, "animation" a 3D plot.</summary>
        public override void OnCommandSend(string value)
        {
            if (value == "plotter")
                Action("@RG2D");
            else if (value == "animation")
                Action("@RG3D");
            else
                base.OnCommandSend(value);
        }

        /// <summary>
        /// Puts the axes back to the starting view of the plot type (a 3D plot starts from the
        /// same tilted view as Action("@RG3D")), for the canvas size the region has now.
        /// </summary>
        public void SetDefaultCoordSys(bool evaluate)
        {
            this.Reset();
            if (ren.PType == PlotType.Plot3D)
                this.ren.Rotate(-100, 10, -2);
            this.ren.Refresh();
            this.ren.Actualize();
            if (evaluate)
                EvaluateClick();
        }

        public void SetDefaultCoordSys()
        {
            SetDefaultCoordSys(true);
        }

        /// <summary>
        /// The mouse wheel at point (in the region's coordinates): over the canvas it zooms the
        /// plot by 10% a notch, as the worksheet zooms a PlotControl, and a 2D plot is evaluated
        /// again for its new range. Returns false elsewhere, where the page scrolls instead.
        /// </summary>
        public bool Zoom(Point point, int wheel)
        {
            if (GetRegionType(point) != "@RG")
                return false;
            double factor = wheel > 0 ? 1.1 : 0.9;
            ren.Scale(factor, factor, factor);
            ren.Actualize();
            if (ren.PType == PlotType.Plot2D)
                EvaluateClick();
            RefreshCanvas();
            RePainter();
            return true;
        }

        /// <summary>Asks for the region to be evaluated again.</summary>
        public void EvaluateClick()
        {
            this.Action("@RG!Calculate:");
        }

        /// <summary>
        /// Status of an export; may come from the export thread. It is handed to the host on the
        /// next tick of the timer, on the UI thread.
        /// </summary>
        public void gifCreater_onStatusChanged(RegionBase region, string status)
        {
            lock (statusQueue)
            {
                statusQueue.Enqueue(new KeyValuePair<RegionBase, string>(this, status));
            }
        }

        static void DeliverStatus(object sender, EventArgs e)
        {
            while (true)
            {
                KeyValuePair<RegionBase, string> item;
                lock (statusQueue)
                {
                    if (statusQueue.Count == 0)
                        return;
                    item = statusQueue.Dequeue();
                }
                if (StatusChanged != null)
                    StatusChanged(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Computes the frames of the animation: the formula with the animation variable replaced
        /// by each value in turn, through the same evaluation as the plot itself. Then the current
        /// frame is put on the canvas. Without an animation variable there are no frames.
        /// </summary>
        internal void CalculateFrames(Store store)
        {
            if (string.IsNullOrEmpty(userFunction))
            {
                CuttingPlanesAngleA = new Vertex2D[0][][];
                CuttingPlanesAngleB = new Vertex3D[0][][,];
                frames = 0;
                return;
            }
            if (!(Reflection && (CuttingPlanesAngleA.Length > 0 || CuttingPlanesAngleB.Length > 0)))
            {
                List<Vertex2D[][]> frames2D = new List<Vertex2D[][]>();
                List<Vertex3D[][,]> frames3D = new List<Vertex3D[][,]>();
                for (int k = 0; k < FrameCount; k++)
                {
                    // The variable is defined for the frame as a definition above the plot would
                    // define it (the latest definition of a name wins), in a copy of the store.
                    using (Store frame = new Store(store.Shared))
                    {
                        frame.FractionsTypeNumeric = store.FractionsTypeNumeric;
                        frame.AppendDefinition(userFunction, new Term[] { new Term(MathMethods.LongNumber(FirstFrameValue + k * FrameValueStep), TermType.Operand, 0) }, new Term[0]);
                        if (ren.PType == PlotType.Plot3D)
                            frames3D.Add(Calculate3D(frame));
                        else
                            frames2D.Add(Calculate2D(frame));
                    }
                }
                CuttingPlanesAngleA = frames2D.ToArray();
                CuttingPlanesAngleB = frames3D.ToArray();
            }
            if (frames < 0 || frames >= System.Math.Max(CuttingPlanesAngleA.Length, CuttingPlanesAngleB.Length))
                frames = 0;
            if (ren.PType == PlotType.Plot3D && CuttingPlanesAngleB.Length > 0)
                ren.cutPlaneAngleB = CuttingPlanesAngleB[frames];
            else if (ren.PType == PlotType.Plot2D && CuttingPlanesAngleA.Length > 0)
                ren.cutPlaneAngle = CuttingPlanesAngleA[frames];
        }

        /// <summary>
        /// One tick of the timer: at the region's speed, shows the next frame (the previous one
        /// while autoScroll is on). A region that runs once stops at its last frame.
        /// </summary>
        void Animate(object sender, EventArgs e)
        {
            if (ShowAttributes || animation == -1)
                return;
            int count = ren.PType == PlotType.Plot3D ? CuttingPlanesAngleB.Length : CuttingPlanesAngleA.Length;
            if (count == 0)
                return;
            int ticksPerFrame = System.Math.Max(1, (1000 / et.Interval) / delayTime);
            if (counter % ticksPerFrame != 0)
                return;
            int next = frames + (autoScroll ? -1 : 1);
            if (next < 0 || next >= count)
            {
                if (animation == (int)PlotType.Plot2D)
                {
                    animationType = -1;
                    return;
                }
                next = (next + count) % count;
            }
            frames = next;
            if (ren.PType == PlotType.Plot3D)
            {
                if (autoRotation)
                    ren.Rotate(0, 2, 0);
                ren.cutPlaneAngleB = CuttingPlanesAngleB[frames];
            }
            else
                ren.cutPlaneAngle = CuttingPlanesAngleA[frames];
            RefreshCanvas();
            RePainter();
        }
    }
}
