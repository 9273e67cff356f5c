/*
 * Hosts a transmission-line-matrix wave simulation: the TLMGrid in TLM supplies the 3D mesh shown
 * in the viewport, and mouse clicks on the 2D canvas place point sources, line sources and walls
 * on its grid. Start subscribes RunSimulation to the per-frame rendering event, and each step
 * copies checkbox settings into the grid, may inject real-world sources, advances one time step
 * and redraws the mesh, the canvas bitmap or both. The rendering flag and the start points are
 * shared across clicks, so line sources and walls take two clicks, with a rubber-band line shown
 * in between. Mouse drag, wheel and arrow keys steer the 3D camera.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;

namespace WpfTransmissionLineMatrixCS
{
    public partial class MainWindow : Window
    {
        
        /// <summary>
        /// Starts with a 100-cell grid; replaced by btnCreateNewRectangle_Click, which rebinds the
        /// mesh to the new grid.
        /// </summary>
        private TLMGrid TLM = new TLMGrid(100);
        /// <summary>
        /// Minimum milliseconds between simulation steps, however often frames are rendered.
        /// </summary>
        private double RunTimeInMS = 10;
        private double LastTimeRendered = 0;
        private bool IsSimulationRunning = false;
        System.Random rand = new System.Random();
        /// <summary>
        /// Boat start column; GenerateRandomBoatPoint moves it while BoatY stays on row 50.
        /// </summary>
        int BoatX = 0;
        int BoatY = 50;
        /// <summary>
        /// True between the first and second click of a line source or wall; it also turns on the
        /// rubber-band line in cnvTLM_MouseMove.
        /// </summary>
        private bool rendering = false;
        private Vector3D zoomDelta;

        /// <summary>
        /// The Raster points hold canvas pixel positions for drawing, while the Canvas points below
        /// hold grid cell indices for TLM.
        /// </summary>
        System.Windows.Point RasterStartPoint = new System.Windows.Point();
        System.Windows.Point RasterEndPoint = new System.Windows.Point();
        System.Windows.Point CanvasStartPoint = new System.Windows.Point();
        System.Windows.Point CanvasEndPoint = new System.Windows.Point();
        
        /// <summary>
        /// Rubber-band preview line; it has to be a child of cnvTLM to show, so clearing the canvas
        /// replaces and re-adds it.
        /// </summary>
        Line TempLine = new Line();

        /// <summary>
        /// Mouse-look state: StartPos and OriginalLookdirection are captured on press, so each move
        /// is measured from the press, not from the previous move.
        /// </summary>
        System.Windows.Point StartPos = new System.Windows.Point();
        System.Windows.Point EndPos = new System.Windows.Point();
        System.Windows.Media.Media3D.Vector3D OriginalLookdirection = new Vector3D();
        bool look = false;


        public MainWindow()
        {
            InitializeComponent();

            this.MouseMove += new MouseEventHandler(mainViewport_MouseMove);
            this.MouseUp += new MouseButtonEventHandler(mainViewport_MouseUp);
            this.MouseDown += new MouseButtonEventHandler(mainViewport_MouseDown);
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(mainViewport_KeyDown);
            Loaded += new RoutedEventHandler(Window_Loaded);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            meshMain.Positions = TLM.Points;
            meshMain.TriangleIndices = TLM.TriangleIndices;

            // A fixed step of 2% of the initial look direction; each wheel notch moves the camera
            // this far along it, and later turning does not change the step.
            zoomDelta = Vector3D.Multiply(0.02, this.camMain.LookDirection);
            
            txtCutOffFrequency.Text = Math.Round(TLM.CutOffFrequency, 1) + " Hz";
            txtRecomendedMAxFrequency.Text = Math.Round(TLM.RecomendedMAximumFrequency, 1) + " Hz";

            txtDimensionsOfRectangle.Text = TLM.RealLength.ToString();
            txtCurrentFrequency.Text = TLM.SourceFrequency.ToString();
            txtSineAmplitude.Text = TLM.Amplitude.ToString();

            cnvTLM.Children.Add(TempLine);
        }

        private void btnCreateNewRectangle_Click(object sender, RoutedEventArgs e)
        {
            // Replacing the grid drops all sources and walls; the mesh must be rebound because it
            // still points at the old grid's collections.
            TLM = new TLMGrid(Convert.ToInt32(txtNewRectangleDimensions.Text));

            meshMain.Positions = TLM.Points;
            meshMain.TriangleIndices = TLM.TriangleIndices;
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // IsSimulationRunning keeps RunSimulation from being subscribed twice, which would
            // step the grid twice per frame.
            if (IsSimulationRunning == true)
            {
                CompositionTarget.Rendering -= RunSimulation;
                btnStart.Content = "Resume";

                IsSimulationRunning = false;

            }
            else
            {
                CompositionTarget.Rendering += RunSimulation;
                btnStart.Content = "Pause";

                IsSimulationRunning = true;
            }
            
        }

        private void btnClearCanvas_Click(object sender, RoutedEventArgs e)
        {
            // Stops the simulation first so no step runs against the grid while it is being
            // cleared.
            if (IsSimulationRunning == true)
            {
                CompositionTarget.Rendering -= RunSimulation;
                IsSimulationRunning = false;
            }
           

            txtNumberOfSimulatedPoints.Text = 0.ToString();

            // Removes drawn markers, the bitmap background and TempLine, so a fresh preview line
            // is created and added back.
            cnvTLM.Children.Clear();
            cnvTLM.Background = Brushes.White;
            
            TempLine = new Line();
            cnvTLM.Children.Add(TempLine);

            TLM.ClearAll();

            btnStart.Content = "Start";
        }

        private void btnReStart_Click(object sender, RoutedEventArgs e)
        {
            TLM.Restart();
        }

        Point GenerateRandomDropPoint()
        {

            int x = 0;
            int y = 0;

            // Random.Next excludes its upper bound, so each coordinate falls in 0..Dimensions-2,
            // for example 0..98 on a 100-cell grid.
            x = rand.Next(0, TLM.Dimensions - 1);
            y = rand.Next(0, TLM.Dimensions - 1);

            


            return new Point(x, y);
        }

        Point GenerateRandomBoatPoint()
        {
            // Moves left two columns per call and wraps to the right edge: from 0 the first call
            // gives 99 on a 100-cell grid, then 97, 95, down to 1, then 99 again.
            if (BoatX >= 2)
            {
                BoatX = BoatX - 2;
            }
            else
            {
                BoatX = TLM.Dimensions - 1;
            }

            return new Point(BoatX, BoatY);
        }

        public void RunSimulation(object sender, EventArgs e)
        {
            RenderingEventArgs args = (RenderingEventArgs)e;


            // Rendering fires about once per frame; a step runs only when at least RunTimeInMS has
            // passed since the last one, so at 60 frames per second with 10 ms this is about one
            // step per frame.
            if (((args.RenderingTime.TotalMilliseconds - LastTimeRendered) >= RunTimeInMS))
            {

                // The grid is told whether any special scattering applies; either
                // reflection/transmission or attenuation turns it on. The checkboxes are read
                // again on every step.
                if (chkReflectionAndTransmission.IsChecked.Value || chkSoundAnnutiation.IsChecked.Value)
                {
                    TLM.NoSpecialScattering = false;
                }
                else
                {
                    TLM.NoSpecialScattering = true;
                }

                if (chkGaussianFilter.IsChecked.Value)
                {
                    TLM.GaussianFilter = true;
                }
                else
                {
                    TLM.GaussianFilter = false;
                }


                if (chkRealWorldExamples.IsChecked.Value)
                {

                    if (chkRainDrops.IsChecked.Value)
                    {
                        // An interval of 0 adds a drop on every step, and the || short-circuits
                        // before the modulo so there is no division by zero; with 50, a drop is
                        // added at steps 0, 50, 100 and so on.
                        if (Convert.ToInt32(txtRandomDropTimeSteps.Text) == 0 || TLM.CurrentTimeStep % Convert.ToInt32(txtRandomDropTimeSteps.Text) == 0)
                        {
                            TLM.SetDeltaSources(GenerateRandomDropPoint());
                        }
                       
                    }
                    else if (chkGaussianRainDrops.IsChecked.Value)
                    {
                        if (Convert.ToInt32(txtRandomDropTimeSteps.Text) == 0 || TLM.CurrentTimeStep % Convert.ToInt32(txtRandomDropTimeSteps.Text) == 0)
                        {
                            TLM.SetGaussianSources(GenerateRandomDropPoint());
                        }
                    }
                    else if (chkBoatWake.IsChecked.Value)
                    {
                        // Boat wake adds a Gaussian source at the next boat point; the checkbox
                        // preset interval of 2 moves the boat two columns every two steps.
                        if (Convert.ToInt32(txtRandomDropTimeSteps.Text) == 0 || TLM.CurrentTimeStep % Convert.ToInt32(txtRandomDropTimeSteps.Text) == 0)
                        {
                            TLM.SetGaussianSources(GenerateRandomBoatPoint());
                        }
                    }
                }

                TLM.CalculateNextTimeStep();

                if (rbtnBoth.IsChecked.Value || rbtnOnly3D.IsChecked.Value)
                {
                    // The grid's point values are refreshed, then Positions is reassigned so the
                    // viewport picks up the new heights.
                    TLM.UpdateValues();
                    meshMain.Positions = TLM.Points;
                }

                if (rbtnOnly2D.IsChecked.Value || rbtnBoth.IsChecked.Value)
                {
                    // A new brush is built on every step from the current pressure field, with the
                    // amplitude passed on to the bitmap builder.
                    ImageBrush myBrush = new ImageBrush();
                    myBrush.ImageSource = CreateBitmapModule.CreateBitmap(TLM.GetCurrentPressure, TLM.Amplitude, false);
                    cnvTLM.Background = myBrush;
                }

                txtNumberOfSimulatedPoints.Text = TLM.CurrentTimeStep.ToString();
                // Stores the time of this step, so the next step waits RunTimeInMS from now.
                LastTimeRendered = args.RenderingTime.TotalMilliseconds;
            }
        }

        private void cnvTLM_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point P = new Point();

            P = e.GetPosition(cnvTLM);
            Point tempP = new Point();

            // Pixels are scaled to grid cells and the axes are swapped: canvas X becomes the
            // grid's Y index. On a 500x500 canvas with 100 cells, a click at (250, 100) gives the
            // grid point X=20, Y=50.
            tempP.Y = Convert.ToInt32(Math.Truncate((P.X * TLM.Dimensions) / cnvTLM.Width));
            tempP.X = Convert.ToInt32(Math.Truncate((P.Y * TLM.Dimensions) / cnvTLM.Height));

            
            if (rbtnLineSource.IsChecked.Value)
            {              
                if (rendering == false)
                {
                    // First click stores the start in both pixel and grid coordinates and marks it
                    // with a dot.
                    CanvasStartPoint = tempP;
                    RasterStartPoint = P;
                    DrawPoint(RasterStartPoint);
                    rendering = true;
                }
                else
                {
                    CanvasEndPoint = tempP;
                    RasterEndPoint = P;
                    DrawLineSource(RasterStartPoint, RasterEndPoint);
                    // Second click rasterises the grid cells between the two grid points and makes
                    // each of them a source, then resets the start state for the next line.
                    TLM.SetSources(BresenhamsLineAlgorithm.GetBresenhamLine(CanvasStartPoint, CanvasEndPoint));
                    CanvasStartPoint = new Point();
                    RasterStartPoint = new Point();
                    rendering = false;
                }        
                
            }
            else if (rbtnSource.IsChecked.Value)
            {
                DrawPoint(P);
                TLM.SetSources(tempP);
            }
            else if (rbtnWall.IsChecked.Value)
            {
                if (rendering == false)
                {
                    CanvasStartPoint = tempP;
                    RasterStartPoint = P;
                    rendering = true;
                }
                else
                {
                    CanvasEndPoint = tempP;
                    RasterEndPoint = P;
                    DrawWall(RasterStartPoint, RasterEndPoint);

                    // Walls take their reflection factor from the text box as a decimal, read at
                    // the moment of the second click.
                    TLM.SetWalls(BresenhamsLineAlgorithm.GetBresenhamLine(CanvasStartPoint, CanvasEndPoint), Convert.ToDecimal(txtReflectionFactor.Text));

                    CanvasStartPoint = new Point();
                    RasterStartPoint = new Point();
                    rendering = false;
                }                       
            }
        }

        private void cnvTLM_MouseMove(object sender, MouseEventArgs e)
        {         
            if (rendering == true)
            {
                // While a line or wall is pending, the preview runs from the stored pixel start to
                // the cursor.
                TempLine.Stroke = Brushes.Black;
                TempLine.StrokeThickness = 1;
                TempLine.X1 = RasterStartPoint.X;
                TempLine.Y1 = RasterStartPoint.Y;

                System.Windows.Point movePoint = new Point();
                movePoint = e.GetPosition(cnvTLM);
                TempLine.X2 = movePoint.X;
                TempLine.Y2 = movePoint.Y;
            }
        }

        void DrawPoint(Point P)
        {
            Ellipse el = new Ellipse();

            el.Width = 10;
            el.Height = 10;
            el.Fill = Brushes.SaddleBrown;

            // Offsets by half the 10-pixel size so the dot is centred on the click.
            Canvas.SetTop(el, P.Y-5);
            Canvas.SetLeft(el, P.X-5);

            cnvTLM.Children.Add(el);
        }

        void DrawLineSource(Point p1, Point p2)
        {
            Line Sourceline = new Line();

            Sourceline.Fill = Brushes.SaddleBrown;
            Sourceline.StrokeThickness = 10;
            Sourceline.Stroke = Brushes.SaddleBrown;
            Sourceline.X1 = p1.X;
            Sourceline.Y1 = p1.Y;
            Sourceline.X2 = p2.X;
            Sourceline.Y2 = p2.Y;

            cnvTLM.Children.Add(Sourceline);
        }

        void DrawWall(Point p1, Point p2)
        {
            Line Wallline = new Line();
            Wallline.Fill = Brushes.Black;
            Wallline.Stroke = Brushes.Black;
            Wallline.StrokeThickness = 10;
            Wallline.X1 = p1.X;
            Wallline.Y1 = p1.Y;
            Wallline.X2 = p2.X;
            Wallline.Y2 = p2.Y;

            cnvTLM.Children.Add(Wallline);
        }

        private void txtCurrentFrequency_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            double temp = 0;
            if (double.TryParse(txtCurrentFrequency.Text, out temp) == true)
            {
                // Zero and unparsable text are ignored, so the grid keeps its last frequency.
                if (temp == 0) return;

                TLM.SourceFrequency = temp;                
            }
        }

        private void txtSineAmplitude_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            decimal temp = new decimal();
            if (decimal.TryParse(txtSineAmplitude.Text, out temp) == true)
            {
                // Zero and unparsable text leave the previous amplitude in place.
                if (temp == 0) return;

                TLM.Amplitude = temp;
            }
        }

        private void chkRainDrops_Checked(object sender, RoutedEventArgs e)
        {
            // Setting txtCurrentFrequency.Text raises its TextChanged handler, which passes the
            // preset frequency on to the grid.
            txtRandomDropTimeSteps.Text = "50";
            txtCurrentFrequency.Text = "5";
        }

        private void chkGaussianRainDrops_Checked(object sender, RoutedEventArgs e)
        {
            txtRandomDropTimeSteps.Text = "50";
            txtCurrentFrequency.Text = "5";
        }

        private void chkBoatWake_Checked(object sender, RoutedEventArgs e)
        {
            txtRandomDropTimeSteps.Text = "2";
            txtCurrentFrequency.Text = "8";
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Enables the three example options only while the clicked box is checked;
            // RunSimulation checks them in the order rain drops, Gaussian rain drops, boat wake
            // and uses only the first one that is checked.
            if (((CheckBox)sender).IsChecked.Value == true)
            {
                chkBoatWake.IsEnabled = true;
                chkGaussianRainDrops.IsEnabled = true;
                chkRainDrops.IsEnabled = true;
            }
            else
            {
                chkBoatWake.IsEnabled = false;
                chkGaussianRainDrops.IsEnabled = false;
                chkRainDrops.IsEnabled = false;
            }
        }

        private void chkReflectionAndTransmission_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked.Value == true)
            {
                TLM.SetReflectionaAndTrasmissionCoefficients(true);
            }
            else
            {
                TLM.SetReflectionaAndTrasmissionCoefficients(false);
            }
        }

        private void chkSoundAnnutiation_Click(object sender, RoutedEventArgs e)
        {
            decimal temp = new decimal();
            // If the text does not parse, the click changes nothing, even on uncheck, so the
            // earlier coefficient stays in place.
            if (decimal.TryParse(txtAttinuation.Text, out temp) == false)
            {
                return;
            }

            if (((CheckBox)sender).IsChecked.Value == true)
            {
                TLM.SetAttenuationCoefficient(temp);
            }
            else
            {
                // Unchecking sets a coefficient of 0 instead of the typed value.
                TLM.SetAttenuationCoefficient(0);
            }
        }

        private void chkSetDifferentSpeed_Click(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).IsChecked.Value == true)
            {
                TLM.SetDifferentSpeed(true);
            }
            else
            {
                TLM.SetDifferentSpeed(false);
            }
        }

        private void txtAttinuation_TextChanged(object sender, TextChangedEventArgs e)
        {
            decimal temp = new decimal();
            if (decimal.TryParse(txtAttinuation.Text, out temp) == false)
            {
                return;
            }

            // The typed value only reaches the grid while attenuation is enabled; otherwise it
            // waits for the checkbox click.
            if (chkSoundAnnutiation.IsChecked.Value == true)
            {
                TLM.SetAttenuationCoefficient(temp);
            }
        }

        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Positive wheel delta moves the camera forward along zoomDelta; negative moves it
            // back.
            if (e.Delta > 0)
            {
                camMain.Position = Point3D.Add(
                  this.camMain.Position, this.zoomDelta);
            }
            else
            {
                camMain.Position = Point3D.Subtract(
                  this.camMain.Position, this.zoomDelta);
            }
        }

        private void mainViewport_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Up and Down are marked handled without moving the camera, so PreviewKeyDown stops
            // them from reaching other controls.
            if (e.Key == Key.Up)
            {
                e.Handled = true;
            }
            if (e.Key == Key.Down)
            {
                e.Handled = true;
            }
         
            if (e.Key == Key.Left)
            {
                Vector3D TempVector = new Vector3D();
                // The cross product of the unit look direction and the up vector gives a sideways
                // vector; Right adds it and Left subtracts it, so the camera strafes without
                // turning.
                TempVector = Vector3D.CrossProduct(Normalize(camMain.LookDirection), camMain.UpDirection);
                camMain.Position -= TempVector;
                
                e.Handled = true;
            }
            if (e.Key == Key.Right)
            {
                Vector3D TempVector = new Vector3D();
                TempVector = Vector3D.CrossProduct(Normalize(camMain.LookDirection), camMain.UpDirection);
                camMain.Position += TempVector;
                e.Handled = true;
            }

        }

        private Vector3D Normalize(Vector3D v)
        {
            Vector3D returnVector = new Vector3D();

            // Divides by the Euclidean length, so (3, 0, 4) becomes (0.6, 0, 0.8).
            double divider = Math.Sqrt(Math.Pow(v.X, 2) + Math.Pow(v.Y, 2) + Math.Pow(v.Z, 2));

            returnVector = v;
            returnVector /= divider;
            return returnVector;
        }

        private void mainViewport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StartPos = e.GetPosition(viewport3D1);

            // Stores the look direction at press time, because each move offsets this stored
            // vector by the total drag.
            OriginalLookdirection = camMain.LookDirection;

            look = true;

        }

        private void mainViewport_MouseUp(object sender, MouseButtonEventArgs e)
        {
            look = false;
        }

        private void mainViewport_MouseMove(object sender, MouseEventArgs e)
        {

            if (look == true)
            {
                EndPos = e.GetPosition(viewport3D1);
                Vector3D LookVector = new Vector3D();

                LookVector = OriginalLookdirection;

                // Each pixel of drag turns the look direction by 0.1: dragging 100 pixels right
                // from the press adds 10 to X, and dragging 50 pixels down subtracts 5 from Y.
                LookVector.X -= (StartPos.X - EndPos.X) * 0.1;
                LookVector.Y += (StartPos.Y - EndPos.Y) * 0.1;

                camMain.LookDirection = LookVector;

            }

        }
    }
}
