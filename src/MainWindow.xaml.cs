/*
 * Builds the simulation when the window is made: relays are loaded and started on the station
 * canvas, a one-second timer calls SendTCCSections, and the canvas elements go to D3.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using 线路绘图工具;

namespace LineSimulation
{
    public partial class MainWindow : Window
    {
        internal static MainWindow Instance { get; private set; }

        public MainWindow()
        {
            Instance = this;
            InitializeComponent();

            // CBI must be built before InitDeviceRelays, which takes each device's relays from the
            // IO lists that CBI fills; its socket's receive thread keeps the object alive.
            new CBI(stationCanvas_); // hands every IO item to the canvas
            stationCanvas_.InitDeviceRelays();
            stationCanvas_.SetFlashTimer();
            stationCanvas_.SetTrainTimer(1);

            TCC tcc = new TCC(stationCanvas_);
            DispatcherTimer tccTimer = new DispatcherTimer();
            tccTimer.Interval = TimeSpan.FromSeconds(1);
            tccTimer.Tick += (sender, e) => tcc.SendTCCSections();
            tccTimer.Start();

            new D3(stationCanvas_.Children.OfType<GraphicElement>().ToList(), stationCanvas_);
        }

        /// <summary>
        /// Scrolls the station by a drag on it.
        /// </summary>
        internal void ScrollStationCanvas(Vector delta)
        {
            // Subtracting the drag makes the drawing follow the pointer: dragging 10 px right
            // lowers the offset by 10.
            stationScrollViewer_.ScrollToHorizontalOffset(stationScrollViewer_.HorizontalOffset - delta.X);
            stationScrollViewer_.ScrollToVerticalOffset(stationScrollViewer_.VerticalOffset - delta.Y);
        }
    }
}
