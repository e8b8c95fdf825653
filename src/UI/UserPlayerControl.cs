/*
 * Hosts a native video window taken from a pooled billet inside a WinForms control and forwards
 * archive playback and PTZ commands to the billet's SDK facade. The constructor queues three steps
 * in order: get a billet, select the camera as its source, then reparent and size the native
 * window under this control. Playback and PTZ commands go through the same queue, while frame
 * stepping calls the facade directly to return a timestamp. The billet and the two window handles
 * are written in queued work and read by resize and frame calls. Disposing the control disposes
 * the queue and then the billet on a thread-pool task.
 */
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using TallaRen.MilestonePlugin.Common;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.Common.Others;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using TallaRen.Timex.Shared.CommonClasses;
using TallaRen.Timex.TimexSharedStandard.Log;
using TallaRen.MilestonePlugin.Enums;
using Grpc.Core;
using PInvoke;
#pragma warning disable AsyncFixer03
#pragma warning disable CS1998

namespace TallaRen.MilestonePlugin.UI
{
    internal sealed class UserPlayerControl : ArchiveVideoControl
    {
        private static readonly TimexLogger TimexLogger = TimexLog.ForContext(typeof(UserPlayerControl));

        public UserPlayerControl(AsyncPool<VideoControlBillet> asyncPool, CameraProperties cameraProperties, bool liveVideo)
        {
            // The queue receives whatever synchronization context is current while the constructor
            // runs.
            queue = new ObservableProcessQueue(System.Threading.SynchronizationContext.Current);
            InitializeComponent();

            // Copied once; a later change to cameraProperties.HasPTZ does not reach this control.
            hasPtz = cameraProperties.HasPTZ;

            // Blocks on the pool inside queued work. On failure the error is only logged,
            // controlBillet stays null and both handles stay zero.
            queue.EnqueueAsync(() =>
            {
                try
                {
                    controlBillet = asyncPool.Get().Result;
                    controlBillet.SdkFacade.SetVideoControlSource(cameraProperties.CameraID, liveVideo);

                    controlHandle = controlBillet.ControlHandle;
                    windowHandle = controlBillet.WindowHandle;
                }
                catch(Exception e)
                {
                    TimexLogger.Error(e);
                }
            });

            // Queued after acquisition because it needs the handles that step stores; any
            // exception from the window calls is logged, not rethrown.
            queue.EnqueueSync(() =>
            {
                try
                {
                    SetHostedControl();
                }
                catch(Exception e)
                {
                    TimexLogger.Error(e);
                }
            });

            // Registered in components, so Dispose(true) runs this teardown.
            DisposableComponent.ToContainer(System.Reactive.Disposables.Disposable.Create(() =>
            {
                queue.Dispose();

                // The billet is disposed off the disposing thread; ?. covers failed acquisition,
                // and LogOnFaulted records a faulting dispose.
                Task.Run(() =>
                {
                    controlBillet?.Dispose();
                })
                .LogOnFaulted();
            }),
                ref components);
        }

        private readonly ObservableProcessQueue queue;

        private void SetHostedControl()
        {
            // Parents the billet's control window to this control's handle so it draws inside it.
            User32.SetParent(controlHandle, Handle);
            // Sets the style to WS_VISIBLE alone, replacing every other style bit of the window.
            User32.SetWindowLong(windowHandle, User32.WindowLongIndexFlags.GWL_STYLE, User32.SetWindowLongFlags.WS_VISIBLE);
            // Fills this control's current client size, with repaint requested.
            User32.MoveWindow(windowHandle, 0, 0, Width, Height, true);
        }

        public override bool HasVisualPtzManagement()
        {
            return hasPtz;
        }

        /// <summary>
        /// PTZ on and off go through the queue, so they run after source selection and reparenting.
        /// </summary>
        public override void TurnOnVisualPtzManagement()
        {
            queue.EnqueueSync(() =>
            {
                controlBillet.SdkFacade.TurnOnVisualPtzManagement();
            });
        }

        public override void TurnOffVisualPtzManagement()
        {
            queue.EnqueueSync(() =>
            {
                controlBillet.SdkFacade.TurnOffVisualPtzManagement();
            });
        }

        /// <summary>
        /// No audio support: the flag is false and Mute, Unmute and SetVolume do nothing.
        /// </summary>
        public override bool GetHasAudioFlag()
        {
            return false;
        }

        public override void Mute()
        {
        }

        public override void Unmute()
        {
        }

        public override void SetVolume(int volume)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            // Until acquisition has stored the handles, a resize only reaches the base class;
            // afterwards the native window is resized to match, without repaint.
            if(controlHandle != IntPtr.Zero)
            {
                User32.MoveWindow(windowHandle, 0, 0, Width, Height, false);
            }

            base.OnResize(e);
        }

        public override void Pause()
        {
            queue.EnqueueSync(() =>
            {
                controlBillet.SdkFacade.ArchivePause();
            });
        }

        public override DateTime? GoToPreviousFrame()
        {
            // Frame steps bypass the queue and run on the caller's thread, so they can return the
            // timestamp after the step. Before the billet arrives there is nothing to step, and no
            // timestamp comes back.
            controlBillet?.SdkFacade.ArchivePreviousFrame();

            return controlBillet?.SdkFacade.GetCurrentTimestamp();
        }

        public override DateTime? GoToNextFrame()
        {
            controlBillet?.SdkFacade.ArchiveNextFrame();

            return controlBillet?.SdkFacade.GetCurrentTimestamp();
        }

        public override void SetSpeed(float speed)
        {
            // The speed is handed to ArchivePlay, so a speed change is issued as a play command at
            // that rate.
            queue.EnqueueSync(() =>
            {
                controlBillet.SdkFacade.ArchivePlay(speed);
            });
        }

        public override void SyncArchiveTime(DateTime currentArchiveTime)
        {
            queue.EnqueueSync(() =>
            {
                // Seeks only when the player is more than one second off. Player at 12:00:00.500,
                // requested 12:00:01.200: 700 ms, no seek; requested 12:00:02.000: 1500 ms, seek.
                // Exactly 1000 ms does not seek.
                if(Math.Abs((controlBillet.SdkFacade.GetCurrentTimestamp() - currentArchiveTime).TotalMilliseconds) > 1000)
                {
                    controlBillet.SdkFacade.ArchiveGoTo(currentArchiveTime);
                }
            });
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the teardown registered in the constructor, so this disposes the
            // queue and schedules billet disposal.
            if(disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// volatile because queued work writes the handles and resize reads them.
        /// </summary>
        private volatile IntPtr controlHandle;
        private VideoControlBillet controlBillet;
        private volatile bool hasPtz;
        private volatile IntPtr windowHandle;
        private System.ComponentModel.IContainer components;
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // UserPlayerControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlText;
            this.Name = "UserPlayerControl";
            this.Size = new System.Drawing.Size(696, 392);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
