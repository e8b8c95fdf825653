// Stand-in for the helper's video control: a plain window, not a renderer. It shows the camera's
// name, LIVE or the playback time, the camera's PTZ position and whether visual PTZ management is on.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace MilestonePlayerExecutor
{
    internal sealed class VideoWindow : Form
    {
        /// <summary>One frame at 25 frames a second.</summary>
        private static readonly TimeSpan Frame = TimeSpan.FromMilliseconds(40);

        private readonly object gate = new object();
        private readonly SiteFile site;
        private readonly Label picture = new Label { Dock = DockStyle.Fill, BackColor = Color.DimGray, ForeColor = Color.White };
        private readonly Timer timer = new Timer { Interval = 200 };
        private string cameraId;
        private bool live;
        private bool visualPtz;
        private DateTime position;
        private DateTime since;
        private float speed;

        /// <summary>
        /// Made on the UI thread, and shown off the screen: the plug-in puts its client area, which
        /// Handle is, inside its own control.
        /// </summary>
        public VideoWindow(SiteFile site)
        {
            this.site = site;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            // The plug-in sizes the window; the picture covers any size up to the screen's.
            Bounds = new Rectangle(new Point(-2 * Screen.PrimaryScreen.Bounds.Width, 0), Screen.PrimaryScreen.Bounds.Size);
            Controls.Add(picture);
            Show();
            picture.Text = "No camera";
            timer.Tick += (sender, e) => Draw();
            timer.Start();
        }

        /// <summary>The camera and the mode; archive playback starts paused at the present time.</summary>
        public void SetSource(string camera, bool liveVideo)
        {
            lock (gate)
            {
                cameraId = camera;
                live = liveVideo;
                Seek(DateTime.UtcNow, 0);
            }
        }

        /// <summary>The playback time in UTC: it runs from the last seek at the playback speed.</summary>
        public DateTime Position
        {
            get
            {
                lock (gate)
                {
                    return position + TimeSpan.FromTicks((long)((DateTime.UtcNow - since).Ticks * (double)speed));
                }
            }
        }

        public bool VisualPtz
        {
            set
            {
                lock (gate)
                {
                    visualPtz = value;
                }
            }
        }

        public void GoTo(DateTime time) => Seek(time, speed);

        /// <summary>Runs at the speed given, backwards when it is negative.</summary>
        public void Play(float newSpeed) => Seek(Position, newSpeed);

        public void Pause() => Seek(Position, 0);

        public void Step(int frames) => Seek(Position + TimeSpan.FromTicks(Frame.Ticks * frames), speed);

        private void Seek(DateTime time, float newSpeed)
        {
            lock (gate)
            {
                position = time;
                since = DateTime.UtcNow;
                speed = newSpeed;
            }
        }

        private void Draw()
        {
            string camera, mode, ptz;
            lock (gate)
            {
                if (cameraId == null)
                {
                    return;
                }

                camera = cameraId;
                mode = live ? "LIVE" : $"{Position:yyyy-MM-dd HH:mm:ss.fff} UTC";
                ptz = visualPtz ? "on" : "off";
            }

            try
            {
                picture.Text = site.Use(s =>
                {
                    Camera shown = s.Cameras.First(c => c.Id.ToString() == camera);
                    return $"{shown.Name}\n{mode}\nPTZ {shown.Pan}, {shown.Tilt}, {shown.Zoom}\nVisual PTZ management {ptz}";
                });
            }
            catch (IOException)
            {
                // The site file is being replaced or is gone: the last picture stays.
            }
        }
    }
}
