/*
 * Runs a tennis minigame on top of MiniGameBase: a lit court, two TennisPlayer objects at opposite
 * Z ends, and a single ball whose motion this class integrates itself. Each frame Update first
 * lets the base class handle the finished screen, then UpdateServe steps the timed serve and the
 * ball's flight. The code then finds the player the ball is travelling toward, triggers a swing
 * when the ball comes within reach, and returns it 0.13 seconds later through StrikeBall. Two
 * bounces without a return end the point, and Restart sets up the next one until a score reaches
 * PointsToWin. PostUpdate keeps the unlaunched ball in the server's left hand.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SynapseGaming.LightingSystem.Core;
using SynapseGaming.LightingSystem.Lights;
using SynapseGaming.LightingSystem.Shadows;
using DirectionalLight = SynapseGaming.LightingSystem.Lights.DirectionalLight;
using IndieEngine;
using IndieEngine.Components;
using IndieEngine.Components.UI;

namespace GameSample.TennisGame
{
    public class TennisGame : MiniGameBase
    {
        /// <summary>
        /// Both StrikeBall and UpdateServe apply this value as a downward acceleration (4
        /// units/s²).
        /// </summary>
        const float Gravity = 4;
        /// <summary>
        /// Restart places the players at Z = ±FieldDepth, and StrikeBall scales its random target
        /// by FieldWidth and FieldDepth.
        /// </summary>
        public const float FieldWidth = 5.45f;
        public const float FieldDepth = 6.53f;

        /// <summary>
        /// The match ends after the point in which either score reaches this value.
        /// </summary>
        const int PointsToWin = 5;

        TennisPlayer[] players;

        /// <summary>
        /// The ball's PosRotScaleComponent is looked up once and receives ballPosition whenever the
        /// ball is in flight.
        /// </summary>
        GameObject tennisBall;
        PosRotScaleComponent tennisBallPSRC;

        ModelComponent tennisBallModelComponent;

        /// <summary>
        /// Simulated ball state in world units; Update passes ballPosition to the players and reads
        /// ballSpeed.Z to choose the receiver.
        /// </summary>
        Vector3 ballPosition;
        Vector3 ballSpeed;

        /// <summary>
        /// Bounces since the last strike: StrikeBall zeroes it, a count of two ends the point, and
        /// only the first two bounces play a sound.
        /// </summary>
        int groundHits = 0;

        /// <summary>
        /// Static content shared by all instances; LoadContent has to run before the constructor,
        /// which reads tennisBallModel and environment.
        /// </summary>
        static Model tennisBallModel;

        /// <summary>
        /// Seconds since the server began the serve. It keeps growing for the rest of the point,
        /// and the launch, swing and strike each fire once as it passes 0.40, 1.1 and 1.3.
        /// </summary>
        float serveTime;

        /// <summary>
        /// One-shot flags for the serve steps, all cleared by Restart; ballHit also gates reception
        /// in Update, so no return can happen before the serve strike.
        /// </summary>
        bool ballLaunched;
        bool ballHit;
        bool swingAnimStarted;

        static SoundEffect hitSound;
        static SoundEffect groundSound;

        /// <summary>
        /// Private and never changed in this class, so players[0] serves every point.
        /// </summary>
        int servingPlayer = 0;

        /// <summary>
        /// Set when a point is scored; it stops ball position updates to the players and starts the
        /// 3.8-second wait before Restart or the match result.
        /// </summary>
        protected bool pointFinished;

        static SceneEnvironment environment;

        /// <summary>
        /// Loads the ball model, court environment and two sound effects into static fields; call
        /// it before constructing a TennisGame.
        /// </summary>
        static public void LoadContent()
        {
            tennisBallModel = TheGame.Get.Content.Load<Model>("Items/TennisBall/tennis_ball");
            environment = TheGame.Get.Content.Load<SceneEnvironment>(@"Level/Tennis_environment");

            hitSound = TheGame.Get.Content.Load<SoundEffect>(@"Items/Racket/hit");
            groundSound = TheGame.Get.Content.Load<SoundEffect>(@"Items/Racket/ground");
        }

        /// <summary>
        /// Runs after the base constructor, so camera and the message widgets already exist. It
        /// sets up music, ball, bloom, lights and level, then creates the players and assigns
        /// controllers before Restart, which reads each player's Controller for the score text.
        /// </summary>
        public TennisGame()
        {
            players = new TennisPlayer[NumPlayers];
            MusicModule.Get.CurrentSet = 1;
            MusicModule.Get.playRandomFromCurrentSet();

            tennisBall = new GameObject();
            tennisBallModelComponent = new ModelComponent(tennisBall, tennisBallModel);
            tennisBallPSRC = tennisBall.FindComponentByType<PosRotScaleComponent>();

            GraphicsModule.Get.bloom.Settings.BaseIntensity = 1;
            GraphicsModule.Get.bloom.Settings.BaseSaturation = 1.02f;
            GraphicsModule.Get.bloom.Settings.BloomIntensity = 0.67f;
            GraphicsModule.Get.bloom.Settings.BloomSaturation = 1.0f;
            GraphicsModule.Get.bloom.Settings.BlurAmount = 1.67f;
            GraphicsModule.Get.bloom.Settings.BloomThreshold = 0.34f;

            // One ambient light and one shadow-casting directional light form a single group; the
            // rig's changes are committed before it is submitted to the light manager.
            LightRig lightrig = new LightRig();
            AmbientLight amb = new AmbientLight();
            amb.Enabled = true;
            amb.DiffuseColor = new Vector3(0.97f, 0.89f, 0.89f);
            amb.Intensity = 0.60f;

            DirectionalLight dirlight = new DirectionalLight();
            dirlight.Enabled = true;
            dirlight.DiffuseColor = new Vector3(0.95f, 0.89f, 0.89f);
            dirlight.Intensity = 0.45f;
            dirlight.Direction = new Vector3(0.34f, -0.5f, -0.52f);
            dirlight.ShadowType = ShadowType.AllObjects;
            dirlight.ShadowQuality = 2.0f;
            dirlight.ShadowPrimaryBias = 1f;
            dirlight.ShadowSecondaryBias = 0.02f;

            LightGroup group = new LightGroup();
            group.Add(amb);
            group.Add(dirlight);

            lightrig.LightGroups.Add(group);
            lightrig.CommitChanges();
            GraphicsModule.Get.SceneInterface.LightManager.Submit(lightrig);

            GraphicsModule.Get.SceneEnvironment = environment;

            GameObject level = new GameObject();
            new ModelComponent(level, TheGame.Get.Content.Load<Model>(@"Level/level_tennis"));

            // Starting value before any serve; PostUpdate positions the in-hand ball until launch,
            // and UpdateServe overwrites this value then.
            ballPosition = new Vector3(0, 5, 0);

            // Player 0 uses the first gender flag. Player 1 uses the second flag when there is
            // one, otherwise the opposite of the first, so with a single entry the opponent has
            // the other gender.
            for (int i = 0; i < NumPlayers; ++i)
            {
                if (i == 0 || TheGame.Get.IsPlayerFemale.Length > 1)
                    players[i] = new TennisPlayer(TheGame.Get.IsPlayerFemale[i]);
                else
                    players[i] = new TennisPlayer(!TheGame.Get.IsPlayerFemale[0]);
            }

            // With one controller only players[0] is driven; players[1].Controller is not assigned
            // here.
            if (TheGame.Get.Players.Length == 1)
            {
                players[0].Controller = TheGame.Get.Players[0];
            }

            if (TheGame.Get.Players.Length == 2)
            {
                // When the second controller's flag is true, the controllers are swapped, so
                // Players[1] drives players[0].
                if (TheGame.Get.IsPlayerFemale[1])
                {
                    players[0].Controller = TheGame.Get.Players[1];
                    players[1].Controller = TheGame.Get.Players[0];
                }
                else
                {
                    players[0].Controller = TheGame.Get.Players[0];
                    players[1].Controller = TheGame.Get.Players[1];
                }
            }

            // Marks the player placed at -FieldDepth; Update mirrors the left/right stroke choice
            // for this player.
            players[1].IsOnTheOtherSide = true;

            //SCORE
            UIComponent scoreComponent = new UIComponent(this);

            // Builds a second score panel laid out like the base constructor's and stores its
            // texts in scores, so Restart writes into these texts; the new backgrounds are not
            // kept in scoresBackgrounds.
            for (int i = 0; i < NumPlayers; i++)
            {
                UIImage scoreBG = new UIImage(scoreComponent.Root, UIMainMenuComponent.optionBackground);
                scoreBG.Scale = 0.5f;
                scoreBG.VerticalAlignment = i == 1 ? UIElement.VerticalAlignmentType.Bottom : UIElement.VerticalAlignmentType.Top;
                scoreBG.HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                scoreBG.Color = new Color(Color.White, 200);

                scores[i] = new UIText(scoreComponent.Root);
                scores[i].TextHorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
                scores[i].SetFont("smallest");
            }

            scores[1].Position = new Vector2(3, 3);
            scores[0].Position = new Vector2(3, -6);
            scores[1].TextVerticalAlignment = UIElement.VerticalAlignmentType.Bottom;
            scores[0].TextVerticalAlignment = UIElement.VerticalAlignmentType.Top;

            // Fixed view over the court, applied to the camera that the base constructor created
            // and made active.
            camera.PosRotScaleComponent.Position = new Vector3(0.043f, 7.13f, 13.69f);
            camera.PosRotScaleComponent.Rotation = new Vector3(0, -0.56f, 0);

            // Places the players and fills the score texts for the first point.
            Restart();
        }

        /// <summary>
        /// Called every frame from Update. Before launch, a main-action press from the server
        /// starts the serve, and serveTime advances only once Served is set. After 0.40 s the ball
        /// leaves the hand with speed (1.25, 2.44, 0.01), the swing starts at 1.1 s, and StrikeBall
        /// sends the ball away at 1.3 s, after which the server may move freely. The in-flight
        /// branch integrates the ball for the whole point, not just the serve.
        /// </summary>
        public void UpdateServe(TimeSpan timeSpan)
        {
            if (players[servingPlayer].Served) serveTime += timeSpan.TotalSecondsF();

            if (ballLaunched)
            {
                // Velocity is updated before position. At 60 frames per second a step is about
                // 0.0167 s, so the vertical speed drops by about 0.067 each frame.
                ballSpeed += new Vector3(0, -Gravity, 0) * timeSpan.TotalSecondsF();
                ballPosition += ballSpeed * timeSpan.TotalSecondsF();

                // A bounce mirrors Y of both position and speed without loss: a position Y of
                // -0.02 becomes 0.02, and a speed Y of -3 becomes 3.
                if (ballPosition.Y < 0)
                {
                    ballPosition *= new Vector3(1f, -1f, 1);
                    ballSpeed *= new Vector3(1f, -1f, 1);

                    groundHits++;

                    if (groundHits <= 2) SoundModule.Get.playSingleSound(groundSound, 1);
                }

                tennisBallPSRC.Position = ballPosition;
            }
            else
            {
                if (players[servingPlayer].Controller.getBool((int)TheGame.Actions.MainAction, true))
                {
                    // Ignored once Served is set, so repeated presses do not restart the timer.
                    if (!players[servingPlayer].Served)
                    {
                        serveTime = 0;
                        players[servingPlayer].Serve();
                        ballLaunched = false;
                    }
                }

                if (serveTime > 0.40f && !ballLaunched)
                {
                    ballLaunched = true;
                    // Converts the hand's base position to world space with the hand transform,
                    // then detaches the model from the hand so it follows tennisBallPSRC alone.
                    ballPosition = Vector3.Transform(players[servingPlayer].GetLeftHandPosBase(), players[servingPlayer].GetLeftHandTransform());
                    ballSpeed = new Vector3(1.25f, 2.44f, 0.01f);
                    tennisBallPSRC.Position = ballPosition;
                    tennisBallModelComponent.RemoveParentTransform();
                    tennisBallModelComponent.CopyPosRotScaleToSceneObject();
                }
            }

            if (serveTime > 1.1f && !swingAnimStarted)
            {
                players[servingPlayer].CanSwing = true;
                players[servingPlayer].Strike(TennisPlayer.StrikeType.RightHigh);
                swingAnimStarted = true;
            }

            if (serveTime > 1.3f && !ballHit)
            {
                ballHit = true;
                StrikeBall();
                players[servingPlayer].CanMove = true;
                players[servingPlayer].CanMoveZOnly = false;

                // The point timer starts from zero here; Restart does not reset it.
                pointFinishedTime = 0;
            }
        }

        /// <summary>
        /// ballReceived holds from the in-reach check until the delayed StrikeBall, timed by
        /// ballReceivedTime; pointFinishedTime counts seconds after a point ends.
        /// </summary>
        bool ballReceived = false;
        float ballReceivedTime = 0;
        float pointFinishedTime = 0;

        public override void Update(TimeSpan timeSpan)
        {
            base.Update(timeSpan);

            UpdateServe(timeSpan);

            if (!pointFinished)
            {
                foreach (TennisPlayer player in players)
                {
                    player.BallPosition = ballPosition;
                }
            }


            // A negative Z speed heads toward players[1] at -FieldDepth; any other speed, zero
            // included, selects players[0] at +FieldDepth.
            int z = 0;
            if (ballSpeed.Z < 0) z = 1;

            // Looks 0.13 s ahead, the same delay after which StrikeBall returns the ball, and
            // lifts the point by 0.0338; this predicted point decides the stroke's side and
            // height.
            Vector3 ballPositionOffset = ballPosition + ballSpeed * 0.13f;
            ballPositionOffset.Y += 0.0338f;

            bool strikeRight;

            // Within reach means less than 1 unit from the receiver on both X and Z with the ball
            // below height 3, checked once per return and only after the serve strike.
            if (Math.Abs(players[z].PSRC.Position.Z - ballPosition.Z) < 1f && Math.Abs(players[z].PSRC.Position.X - ballPosition.X) < 1f && ballPosition.Y < 3 && !ballReceived && ballHit)
            {
                ballReceived = true;
                ballReceivedTime = 0;

                players[z].CanSwing = true;
                // Right when the predicted X exceeds the player's X, reversed for the player on
                // the other side. Example: a predicted point at X 0.4, height 1.5 with players[0]
                // at X 0 gives right and, since 1 <= 1.5 < 1.8, RightMiddle.
                strikeRight = (ballPositionOffset.X > players[z].PSRC.Position.X);
                if (players[z].IsOnTheOtherSide) strikeRight = !strikeRight;

                if (!strikeRight)
                {
                    if (ballPositionOffset.Y < 1)
                    {
                        players[z].Strike(TennisPlayer.StrikeType.LeftLow);
                    }
                    else if (ballPositionOffset.Y < 1.8f)
                        players[z].Strike(TennisPlayer.StrikeType.LeftMiddle);
                    else
                        players[z].Strike(TennisPlayer.StrikeType.LeftHigh);
                }
                else
                {
                    if (ballPositionOffset.Y < 1)
                        players[z].Strike(TennisPlayer.StrikeType.RightLow);
                    else if (ballPositionOffset.Y < 1.8f)
                        players[z].Strike(TennisPlayer.StrikeType.RightMiddle);
                    else
                        players[z].Strike(TennisPlayer.StrikeType.RightHigh);
                }
            }

            if (ballReceived)
            {
                ballReceivedTime += timeSpan.TotalSecondsF();

                // The return is always struck 0.13 s after reception, whichever stroke was chosen.
                if (ballReceivedTime > 0.13f)
                {
                    ballReceived = false;
                    StrikeBall();
                }
            }

            // A bounce flips only the Y speed, so z still names the side the ball was heading to
            // and the other player, 1 - z, takes the point; two bounces while moving toward
            // negative Z score for players[0].
            if (groundHits >= 2 && !pointFinished)
            {
                players[1 - z].Score += 1;
                pointFinished = true;
                messageText.Text.Clear();
                messageText.Text.Append(PlatformModule.GetGamerName(players[1-z].Controller));
                messageText.Text.Append(" scores a point!");
                messageText.ProcessText();
                messageComponent.PlayAnimationSet("show");
            }


            if (pointFinished)
            {
                pointFinishedTime += timeSpan.TotalSecondsF();

                // After 3.8 s, either the next point is set up or, once a score has reached
                // PointsToWin, the match result is shown once; setting gameFinished hands the
                // Accept/Back choice to MiniGameBase.Update.
                if (pointFinishedTime > 3.8f)
                {
                    if (players[0].Score < PointsToWin && players[1].Score < PointsToWin)
                    {
                        Restart();
                    }
                    else
                    {
                        if (!gameFinished)
                        {
                            gameFinished = true;
                            gameFinishedTime = 0;
                            messageText.Text.Clear();
                            int winner = 0;
                            // The winner is 1 only when players[1].Score equals PointsToWin;
                            // otherwise it is 0.
                            if (players[1].Score == PointsToWin) winner = 1;
                            messageText.Text.Append(PlatformModule.GetGamerName(players[winner].Controller));
                            messageText.Text.Append(" wins the match!");
                            messageText.ProcessText();
                            messageComponent.PlayAnimationSet("show2");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Aims the ball at a random point on the opposite half and tries up to ten horizontal
        /// speeds, 6·(11 - i)/11, from 6 down to about 1.09, for an arc above height 1.3 where Z =
        /// 0. For each speed, the flight time to the target fixes the vertical speed that lands the
        /// ball exactly there under Gravity, and the height at the net crossing is tested. If no
        /// attempt clears, the slowest one is kept.
        /// </summary>
        private void StrikeBall()
        {
            for (int i = 0; i < 10; ++i)
            {
                // The target's Z sign is opposite to the ball's current Z; a ball at exactly Z = 0
                // gets a target Z of 0.
                Vector3 targetPos = new Vector3(CommonTools.Random.randomHalfFloat() * FieldWidth * 1.6f, 0, (CommonTools.Random.randomFloat() * 0.5f + 0.3f) * Math.Sign(ballPosition.Z) * -1f * FieldDepth);
                Vector3 ballSpeedNorm = (targetPos - new Vector3(ballPosition.X, 0, ballPosition.Z)).NormalizedSafeCopy();
                ballSpeed = ballSpeedNorm * 6 * (10 - i + 1) / 11f;

                float targetDist = (targetPos - new Vector3(ballPosition.X, 0, ballPosition.Z)).Length();
                // The normalized direction has Y = 0, so this is the horizontal speed and
                // targetTime is the horizontal flight time.
                float targetTime = targetDist / ballSpeed.Length();
                float netDist = Math.Abs(ballPosition.Z);
                float netTime = netDist / Math.Abs(ballSpeed.Z);

                // Solves y0 + vy·t - (Gravity/2)·t² = 0 for vy. Example: ball at (0, 1, 6.53),
                // target (0, 0, -3), speed 6: t ≈ 9.53/6 ≈ 1.59, vy ≈ (-1 + 2·2.52)/1.59 ≈ 2.55;
                // the net is reached after 6.53/6 ≈ 1.09 s at height ≈ 1 + 2.77 - 2.37 ≈ 1.40, so
                // the first attempt is kept.
                ballSpeed.Y = (-ballPosition.Y - -Gravity / 2 * targetTime * targetTime) / targetTime;

                float netHeight = ballPosition.Y + ballSpeed.Y * netTime + -Gravity / 2 * netTime * netTime;

                if (netHeight >= 1.3f)
                    break;
            }

            SoundModule.Get.playSingleSound(hitSound, 1);

            // Each strike starts a fresh bounce count, so only bounces after the latest return can
            // end a point.
            groundHits = 0;
        }

        /// <summary>
        /// Runs after Update; until launch it re-parents the ball to the server's left-hand
        /// transform every frame, so the ball follows the hand's animation.
        /// </summary>
        public override void PostUpdate()
        {
            base.PostUpdate();
            if (!ballLaunched)
            {
                tennisBallModelComponent.SetParentTransform(players[servingPlayer].GetLeftHandTransform());
                tennisBallPSRC.Position = players[servingPlayer].GetLeftHandPosBase();
                tennisBallModelComponent.CopyPosRotScaleToSceneObject();
            }
        }

        /// <summary>
        /// Called by MiniGameBase.Update on Accept after the match; passes initializeTennis to
        /// Clear.
        /// </summary>
        public override void NewGame()
        {
            TheGame.Get.Clear(TheGame.Get.initializeTennis);
        }

        /// <summary>
        /// Called from the constructor and after each non-final point. It resets the serve flags so
        /// UpdateServe waits for a new press, puts the players at Z = ±FieldDepth, and lets the
        /// server move only along Z. It also clears the point state. Only ballPosition.X is zeroed,
        /// since PostUpdate positions the in-hand ball until launch. Scores are kept.
        /// </summary>
        public override void Restart()
        {
            base.Restart();

            serveTime = 0;

            ballLaunched = false;
            swingAnimStarted = false;
            ballHit = false;

            players[0].FindComponentByType<PosRotScaleComponent>().Position = new Vector3(0, 0, FieldDepth);
            players[1].FindComponentByType<PosRotScaleComponent>().Position = new Vector3(0, 0, -FieldDepth);

            players[0].CanMove = true;
            players[1].CanMove = true;

            players[0].Served = false;
            players[1].Served = false;

            players[servingPlayer].CanMoveZOnly = true;

            pointFinished = false;

            groundHits = 0;

            ballPosition.X = 0;

            // Rewrites each score text as the gamer name, a newline and "Score: n/5", for example
            // "Score: 3/5".
            for (int i = 0; i < NumPlayers; ++i)
            {
                scores[i].Text.Clear();
                scores[i].Text.Append(PlatformModule.GetGamerName(players[i].Controller));
                scores[i].Text.Append("\nScore: ");
                scores[i].Text.Append(players[i].Score);
                scores[i].Text.Append("/");
                scores[i].Text.Append(PointsToWin);

                scores[i].ProcessText();
            }
        }
    }
}
