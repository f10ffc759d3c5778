/*
 * A 2D debug overlay that shows frame rate, the time between update calls and between draw calls,
 * per-thread profiler timings with usage bars, optional camera position and rotation, and a
 * free-form development message. The constructor builds the text elements and one bar group per
 * profiler under Root. Update measures the update interval on every visible call but rebuilds the
 * text only when the game's update counter is a multiple of 20, pulling profiler results through
 * ProcessProfilers. Draw measures the draw interval, feeds it to a 60-frame rolling FPS counter,
 * and paints a large FPS readout when profiling is on and the rate drops. The most recently
 * constructed instance is reachable through the static Get.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Design;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;

namespace IndieEngine.Components
{
    public class DebugComponent : D2Component
    {
        /// <summary>
        /// Window size for the rolling FPS average; with every frame at 1/60 s the window sums to 1
        /// s and countFPS returns 60.
        /// </summary>
        private const int NumFramesForFPS = 60;
        private D2Text names;
        private D2Text values;
        private D2Text cameraParameters;
        private D2Text developmentText;
        /// <summary>
        /// These four arrays share one index per profiler, the same index passed to
        /// Profiler.GetProfiler and GetThreadName.
        /// </summary>
        private D2Text[] profilerCaptions = new D2Text[Profiler.NumProfilers];
        private D2Image[] profilerMaxImages = new D2Image[Profiler.NumProfilers];
        private D2Image[] profilerUsageImages = new D2Image[Profiler.NumProfilers];
        private D2Group[] profilerGroups = new D2Group[Profiler.NumProfilers];
        /// <summary>
        /// Both "previous" timestamps start at 0, so the first interval measured is the whole clock
        /// value rather than one frame.
        /// </summary>
        private double previousUpdateTime;
        private double previousDrawTime;
        private double drawTime;
        private float fps;
        /// <summary>
        /// Holds frame times in seconds, oldest first; the zero start makes early FPS readings very
        /// high until the window fills.
        /// </summary>
        private float[] lastFrames = new float[NumFramesForFPS];
        /// <summary>
        /// Overwritten by each constructor, so Get returns the last DebugComponent created.
        /// </summary>
        private static DebugComponent instance;
        private bool drawD2Groups;
        /// <summary>
        /// Only suppresses the text rows of a profiler; its usage bar is still resized in
        /// ProcessProfilers.
        /// </summary>
        private bool[] profilerHidden = new bool[Profiler.NumProfilers];

        public static DebugComponent Get
        {
            get
            {
                return instance;
            }
        }

        public bool DrawD2Groups
        {
            get
            {
                return drawD2Groups;
            }
            set
            {
                drawD2Groups = value;
            }
        }

        public string DevelopmentText
        {
            get
            {
                return developmentText.Text.ToString();
            }
            // A non-empty message unhides the whole component, but setting "" does not hide it
            // again.
            set
            {
                developmentText.SetText(value);
                if (!value.Equals(""))
                    IsHidden = false;
            }
        }

        /// <summary>
        /// When true, Update hides the names and values columns and shows camera position and
        /// rotation in their place.
        /// </summary>
        public bool DisplayCameraParameters { get; set; }

        public DebugComponent(GameObject owner)
            : base(owner, true)
        {
            // Registers as the static instance before any element is built.
            instance = this;
            Root.Size = GraphicsModule.Get.ViewportSize;

            cameraParameters = new D2Text(Root, "");
            cameraParameters.SetFont("smallest");

            developmentText = new D2Text(Root, "");
            developmentText.SetFont("smallest");
            developmentText.TextVerticalAlignment = D2Element.VerticalAlignmentType.Bottom;
            if (PlatformModule.IsXbox)
                developmentText.Position =new Vector2(120, -72);

            names = new D2Text(Root, "");
            names.SetFont("smallest");
            values = new D2Text(Root, "");
            values.SetFont("smallest");
            // Values sit in a second column 500 px right of the names, so each value lines up with
            // its label by newline count.
            values.Position = new Vector2(500, 0);
            names.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            names.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            names.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            names.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;
            values.HorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            values.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
            values.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Left;
            values.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;

            for (int i = 0; i < profilerCaptions.Length; i++)
            {
                D2Group newGroup = new D2Group(Root);
                profilerGroups[i] = newGroup;

                // Groups are stacked 80 px apart, so profiler 2 starts at y = 160.
                newGroup.Position = new Vector2(0, 80 * i);

                D2Text newText = profilerCaptions[i] = new D2Text(newGroup,
                    GetThreadName(i));
                newText.SetFont("smallest");
                newText.TextHorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
                newText.TextVerticalAlignment = D2Element.VerticalAlignmentType.Top;
                newText.ProcessText();
                newText.Position = new Vector2(-5, 5);

               // Grey 300×30 bar marking the full budget of one target frame.
               D2Image newImage = profilerMaxImages[i] = 
                   new D2Image(newGroup, RenderTools.WhiteSquareTexture);
                newImage.Size = new Vector2(300, 30);
                newImage.Position = new Vector2(-10, 32);
                newImage.HorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
                newImage.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
                newImage.Color = new Color(120, 120, 120);
                
                newImage =
                   profilerUsageImages[i] =
                   new D2Image(newGroup, RenderTools.WhiteSquareTexture);
                // The yellow usage bar is 2 px smaller than the grey bar and offset by one pixel,
                // leaving a grey border; ProcessProfilers later changes only its width.
                newImage.Size = profilerMaxImages[i].Size - new Vector2(2, 2);
                newImage.Position = profilerMaxImages[i].Position + new Vector2(-1, 1);
                newImage.HorizontalAlignment = D2Element.HorizontalAlignmentType.Right;
                newImage.VerticalAlignment = D2Element.VerticalAlignmentType.Top;
                newImage.Color = new Color(255, 255, 0);
            }
        }

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);
            if (IsHidden)
                return;

            // Measured before the every-20th check, so the reported interval is always the gap to
            // the immediately preceding update, not to the last text refresh.
            double currentUpdateTime = CommonTools.CurrentTimeMilliseconds();
            double timeSincePreviousUpdate = currentUpdateTime - previousUpdateTime;
            previousUpdateTime = currentUpdateTime;

            // Text rebuild runs only when the update counter is a multiple of 20, so the displayed
            // numbers change at most once every 20 updates.
            if (IndieGame.Get.UpdateCounter % 20 != 0)
                return;

            names.Text.Clear();
            values.Text.Clear();

            names.Text.Append("FPS: \n");
            // "0." rounds FPS to a whole number, while "0.00" below keeps two decimals for the
            // millisecond intervals.
            values.Text.AppendFormat("{0:0.}\n", fps);
            names.Text.Append("Time between update calls: \n");
            values.Text.AppendFormat("{0:0.00}\n", timeSincePreviousUpdate);
            names.Text.Append("Time between draw calls: \n");
            values.Text.AppendFormat("{0:0.00}\n", drawTime);

            ProcessProfilers();

            names.ProcessText();
            values.ProcessText();

            if (DisplayCameraParameters)
            {
                // The camera text is fetched from the active camera on every refresh.
                names.IsHidden = values.IsHidden = true;
                cameraParameters.Text.Clear();
                cameraParameters.Text.Append("Position: ");
                cameraParameters.Text.Append(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Position.X);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Append(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Position.Y);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Append(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Position.Z);
                cameraParameters.Text.Append("\nRotation: ");
                cameraParameters.Text.Append(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation.X);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Append(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation.Y);
                cameraParameters.Text.Append(", ");
                cameraParameters.Text.Append(GraphicsModule.Get.GetActiveCamera().PosRotScaleComponent.Rotation.Z);
                cameraParameters.ProcessText();
            }
            else
            {
                names.IsHidden = values.IsHidden = false;
                cameraParameters.SetText("");
            }

            // A development message takes over the screen by hiding both columns and every
            // profiler group; nothing shown here unhides the groups afterwards.
            if (developmentText.Text.Length > 0)
            {
                names.IsHidden = values.IsHidden = true;
                for (int i = 0; i < profilerCaptions.Length; i++)
                    profilerGroups[i].IsHidden = true;
            }
        }
        
        /// <summary>
        /// index must be below Profiler.NumProfilers or the array access throws.
        /// </summary>
        public void SetProfilerResultsDisplayed(int index, bool displayed)
        {
            profilerHidden[index] = !displayed;
        }

        private string GetThreadName(int index)
        {
            if(index == 0)
                return "Main thread:\n";
            if(index == 1)
                return "Update thread 1:\n";
            if(index == 2)
                return "Update thread 2:\n";
            if (index == 3)
                return "Update thread 3:\n";
            // Indices above 3 get an empty caption.
            return "";
        }

        /// <summary>
        /// Appends per-thread timing lines to the names and values columns and resizes each
        /// thread's usage bar; it relies on Update having just cleared both texts.
        /// </summary>
        private void ProcessProfilers()
        {
            if (!Profiler.TimeProfilingEnabled)
                return;
            
            for (int i = 0; i < profilerCaptions.Length; i++)
            {

                Profiler profiler = Profiler.GetProfiler(i);

                // Profilers with no results keep their previous bar size and color.
                if (profiler.GetNumResults() == 0)
                    continue;

                profiler.SortResultsList();

                if (!profilerHidden[i])
                {
                    names.Text.Append(GetThreadName(i));
                    values.Text.Append("\n");
                }

                // Every result counts toward the total, including those below the 0.05 display
                // threshold and those of hidden profilers.
                double totalTimeSum = 0;
                for (int j = 0; j < profiler.GetNumResults(); j++)
                {
                    string name = profiler.GetResultName(j);
                    double time = profiler.GetResultTime(j);

                    totalTimeSum += time;

                    // Entries under 0.05 are left out of the list to keep it short, but still
                    // counted in the total.
                    if (time >= 0.05 && !profilerHidden[i])
                    {
                        names.Text.Append("     ");    
                        names.Text.Append(name);
                        names.Text.Append("\n");
                        values.Text.AppendFormat("{0:0.##}", time);
                        values.Text.Append("\n");
                    }
                }

                if(!profilerHidden[i])
                {
                    names.Text.Append("     Total time:\n");
                    values.Text.AppendFormat("{0:0.##}\n", totalTimeSum);
                }

                // Ratio of measured time to the frame budget; with a 16.67 ms target and 20 ms
                // measured it is 1.2, clamped to 1.1 below.
                float usageRatio =
                    (float)(totalTimeSum / IndieGame.Get.TargetElapsedTime.TotalMilliseconds);
                if (usageRatio > 1.1f)
                    usageRatio = 1.1f;

                // Width is the inner width 298 times the ratio, truncated; at ratio 1.1 it is 327
                // px, overrunning the grey bar to show overload.
                profilerUsageImages[i].Size = new Vector2((int)((profilerMaxImages[i].Size.X - 2) * usageRatio),
                       profilerMaxImages[i].Size.Y - 2);
                if (usageRatio >= 1.0f)
                    profilerUsageImages[i].Color = Color.Red;
                else
                    profilerUsageImages[i].Color = Color.Yellow;
            }
        }
        
        /// <summary>
        /// Shifts the window left by one while summing the 59 newest stored times plus
        /// thisFrameTime, then stores thisFrameTime last; avgFrameTime is therefore a sum, not an
        /// average.
        /// </summary>
        float countFPS(float thisFrameTime)
        {
            float avgFrameTime = thisFrameTime;

            for (int i = 1; i < NumFramesForFPS; i++)
            {
                lastFrames[i - 1] = lastFrames[i];
                avgFrameTime += lastFrames[i];
            }
            lastFrames[NumFramesForFPS - 1] = thisFrameTime;
            // Guards the division when every slot is zero, giving 60 FPS instead of infinity.
            if (avgFrameTime == 0)
                avgFrameTime = 1;

            // Frames divided by total seconds; after the first 0.016 s frame into an all-zero
            // window this yields 3750.
            return NumFramesForFPS / avgFrameTime;
        }
        
        /// <summary>
        /// Runs whether or not the component is hidden, so draw timing and FPS keep updating.
        /// </summary>
        public override void Draw(Vector2 screenOffset)
        {
            Profiler.start("DebugComponent.Draw");

            base.Draw(screenOffset);

            double currentDrawTime = CommonTools.CurrentTimeMilliseconds();
            drawTime = currentDrawTime - previousDrawTime;
            previousDrawTime = currentDrawTime;
            // drawTime is in milliseconds; dividing by 1000 gives seconds for countFPS.
            fps = countFPS((float)drawTime / 1000f);

            // The big readout appears only while profiling is enabled and the rate is below 59.5.
            if(Profiler.TimeProfilingEnabled && fps < 59.5f)
            {
                GraphicsModule.Get.SpriteBatch.Begin();
                // Drawn at scale 4 near the top-right corner, placed further in on Xbox.
                GraphicsModule.Get.SpriteBatch.DrawString(Fonts.GetFont("smallest").Key, "FPS: " +
                    ((int)fps).ToString(CultureInfo.InvariantCulture),
                    new Vector2(GraphicsModule.Get.ViewportSize.X - (PlatformModule.IsXbox ? 150 : 80),
                    PlatformModule.IsXbox ? 80 : 0), Color.DarkGray, 0, Vector2.Zero,
                    4.0f, SpriteEffects.None, 0.0f);
                GraphicsModule.Get.SpriteBatch.End();
            }

            Profiler.end("DebugComponent.Draw");
        }
        public override void PreUpdate()
        {
            // Only the base pre-update is skipped when disabled; the drawable re-registration
            // below still runs.
            if(Enabled)
                base.PreUpdate();
            // Removing then adding keeps the component registered with GraphicsModule's 2D UI
            // drawables on every pre-update.
            GraphicsModule.Get.RemoveDrawableUI2D(this);
            GraphicsModule.Get.AddDrawableUI2D(this);
        }
    }
}
