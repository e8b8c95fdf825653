using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using System.Windows.Forms;
using TallaRen.Timex.Shared.CommonClasses;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace TallaRen.MilestonePlugin.Sdk
{
    /// <summary>
    /// A user control for displaying live and playback video from a Milestone surveillance camera.
    /// </summary>
    internal sealed class MilestoneWrapperVideoControl : UserControl
    {
        private readonly ImageViewerControl imageViewerControl;
        private readonly PlaybackUserControl playbackUserControl;
        private readonly IDisposable resetDigitalZoomSubscription;
        private FQID playbackFqid;
        private object timeIndicationReceiver;
        private IContainer components;

        /// <summary>
        /// Updated by MessageReceiver from playback time indications, not by the commands in this
        /// class.
        /// </summary>
        public DateTime CurrentTimestamp { get; set; }

        //Constructor
        public MilestoneWrapperVideoControl()
        {
            InitializeComponent();

            imageViewerControl = ClientControl.Instance.GenerateImageViewerControl();
            imageViewerControl.EnableVisibleCameraName = false;
            imageViewerControl.Dock = DockStyle.Fill;
            imageViewerControl.EnableMousePtzEmbeddedHandler = true;
            imageViewerControl.EnableDigitalZoom = true;

            Controls.Add(imageViewerControl);

            playbackUserControl = ClientControl.Instance.GeneratePlaybackUserControl();
            playbackUserControl.Dock = DockStyle.Bottom;

            Controls.Add(playbackUserControl);
            playbackUserControl.Refresh();

            playbackFqid = ClientControl.Instance.GeneratePlaybackController();
            playbackUserControl.Init(playbackFqid);
            // The playback bar stays hidden, so playback is driven only through the methods below.
            playbackUserControl.Visible = false;

            timeIndicationReceiver = EnvironmentManager.Instance.RegisterReceiver(
                MessageReceiver,
                new MessageIdFilter("SmartClient.PlaybackCurrentTimeIndication"));

            //Reset the digital zoom state on right mouse button click
            resetDigitalZoomSubscription = Observable.FromEventPattern(e => imageViewerControl.RightClickEvent += e, e => imageViewerControl.RightClickEvent -= e)
                .Subscribe(e =>
                {
                    // Toggling the zoom off and back on clears the current zoom. Restoring the
                    // saved value keeps PTZ mode, which has zoom disabled, disabled.
                    var originalSetting = imageViewerControl.EnableDigitalZoom;
                    imageViewerControl.EnableDigitalZoom = false;
                    imageViewerControl.EnableDigitalZoom = originalSetting;
                });

            // The teardown is added to components, so it runs from Dispose(bool) when disposing.
            // The event subscription is dropped before the viewer closes. Fields are set to null
            // so a second run skips the release and unregister calls.
            Disposable.Create(() =>
            {
                resetDigitalZoomSubscription?.Dispose();
                imageViewerControl?.Disconnect();
                imageViewerControl?.Close();
                imageViewerControl?.Dispose();

                if (this.playbackFqid != null)
                {
                    ClientControl.Instance.ReleasePlaybackController(this.playbackFqid);
                    this.playbackFqid = null;
                }

                if (this.timeIndicationReceiver != null)
                {
                    EnvironmentManager.Instance.UnRegisterReceiver(this.timeIndicationReceiver);
                    this.timeIndicationReceiver = null;
                }
            }).ToContainer(ref components);
        }

        private object MessageReceiver(Message message, FQID destination, FQID sender)
        {
            // This receiver is only registered for the current time indication. The cast throws
            // InvalidCastException if Data is not a DateTime.
            this.CurrentTimestamp = (DateTime)message.Data;
            return null;
        }

        /// <summary>
        /// Sets the live or playback video source.
        /// </summary>
        /// <param name="cameraFqid">The FQID of the camera.</param>
        /// <param name="liveVideo">Whether or not this video should be live or playback.</param>
        public void SetSource(FQID cameraFqid, bool liveVideo)
        {
            imageViewerControl.CameraFQID = cameraFqid;
            imageViewerControl.Initialize();
            imageViewerControl.EnableVisibleLiveIndicator = liveVideo;
            // Mode is set on the shared EnvironmentManager.Instance, so the switch applies to
            // everything using that instance, not just this viewer.
            EnvironmentManager.Instance.Mode = liveVideo ? Mode.ClientLive : Mode.ClientPlayback;
            imageViewerControl.Connect();
            imageViewerControl.Selected = true;

            // The playback controller is attached only for recorded video. Live video never uses
            // playbackFqid.
            if (!liveVideo)
            {
                playbackUserControl.SetCameras(new List<FQID> { cameraFqid });
                imageViewerControl.PlaybackControllerFQID = playbackFqid;
                playbackUserControl.SetEnabled(true);
                imageViewerControl.StartBrowse();
                EnvironmentManager.Instance.SendMessage(new Message(MessageId.System.ModeChangeCommand, Mode.ClientPlayback), playbackFqid);
                // These messages go to this control's own controller, so other playback
                // controllers are not affected.
                EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackSkipModeCommand", PlaybackSkipModeData.Skip), playbackFqid);
            }
        }

        /// <summary>
        /// Changes playback video position to the desired position.
        /// </summary>
        public void GoTo(DateTime dateTime)
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData() { Command = "Goto", DateTime = dateTime }), playbackFqid);
        }

        /// <summary>
        /// Moves playback video to the next frame and waits briefly for the change to take effect.
        /// </summary>
        public void NextFrame()
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData() { Command = "Next" }), playbackFqid);
            // Blocks the calling thread for 200 ms, including the UI thread if called from it.
            Task.Delay(200).Wait();
        }

        /// <summary>
        /// Moves playback video to the previous frame and waits briefly for the change to take effect.
        /// </summary>
        public void PreviousFrame()
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData(){ Command = "Previous" }), playbackFqid);
            Task.Delay(200).Wait();
        }

        /// <summary>
        /// Stops the playback video.
        /// </summary>
        public void Pause()
        {
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand", new PlaybackCommandData() { Command = "PlayStop" }), playbackFqid);
        }

        /// <summary>
        /// Starts a playback at the regular speed or at user defined speed.
        /// </summary>
        public void Play(float speed)
        {
            // The sign of speed picks the direction, and the value is sent unchanged. For example,
            // -2 gives PlayReverse with Speed -2, and 0 gives PlayForward with Speed 0.
            EnvironmentManager.Instance.SendMessage(new Message("SmartClient.PlaybackCommand",
                new PlaybackCommandData() { Command = speed < 0 ? "PlayReverse" : "PlayForward", Speed = speed }), playbackFqid);
        }

        /// <summary>
        /// Turn on the visual PTZ management by disabling the digital zoom.
        /// </summary>
        public void TurnOnVisualPtzManagement()
        {
            // While zoom is disabled, the right-click reset leaves it disabled, because it
            // restores the saved value.
            imageViewerControl.EnableDigitalZoom = false;
        }

        /// <summary>
        /// Turn off the visual PTZ management by enabling the digital zoom.
        /// </summary>
        public void TurnOffVisualPtzManagement()
        {
            imageViewerControl.EnableDigitalZoom = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Margin = new Padding(0);
            this.Name = "MilestoneWrapperVideoControl";
            this.Size = new Size(754, 384);
            this.ResumeLayout(false);
        }
    }
}
