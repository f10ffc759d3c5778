using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
     
using System.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using SynapseGaming.LightingSystem.Core;
/* ============================================================
* 
* Module: IndieEngine.cs
* This module contains the implementation of the class IndieGame and the class GraphicModule
* used on the entire project.
* 
* ============================================================
*/
namespace IndieEngine
{
	public class IndieGame:Game
	{

		//
		//	The number of threads to use for updating games objects.
		//
		public const int NumUpdateThreads = 2;

		//Update counter.
		int updateCounter;

		//TimeSpan used for update.
		TimeSpan updateTime;

		//GameObject used for debbuging.
		GameObject debugGameObject;

		/// <summary>
		/// Per-worker handshake. The main thread clears the finished flag and then sets the work
		/// flag. The worker clears the work flag and then sets the finished flag. Keep this order
		/// on both sides.
		/// </summary>
		private Thread[] updateGameObjectsThreads = new Thread[NumUpdateThreads];
		private bool[] canUpdateGameObjectsThreadsWork = new bool[NumUpdateThreads];
		private bool[] haveUpdateGameObjectsThreadsFinished = new bool[NumUpdateThreads];

		protected bool threadingEnabled;


		//GameObject list.
		protected List<GameObject> gameObjects = new List<GameObject>();

		//List to add GameObjects asyncronously.
		private List<GameObject> gameObjectsAddList = new List<GameObject>();

		//List to destroy GameObjects asyncronously.
		private List<GameObject> gameObjectsRemoveList = new List<GameObject>();

		Exception unhandledException;

		AfterClearedDelegate afterClearedDelegate;

		//Used for finish the game.
		bool finished;

		//IsPause flag to see if the update threads will update game objects, like select was pressed.
		bool isPaused;
		bool togglePause;

		//Speed modifier for update
		private float speedModifier = 1.0f;

		//Singleton instance.
		static IndieGame instance;

		/**Get accessors*/
		public static IndieGame Get { get { return instance; } }
		public bool IsPaused { get { return isPaused; } 
			// Setting this only requests a toggle. The getter keeps the old value until the next
			// Update applies it in the pre-update phase.
			set { if (value && !isPaused) { togglePause = true; } if (!value && isPaused) { togglePause = true; } } }
		public bool IsLoading { get; set; } 

		public int UpdateCounter { get { return updateCounter; } }
		public float SpeedModifier { get { return speedModifier; } set { speedModifier = value; } }
		private Thread mainThread;

		public IndieGame(string[] arguments):base()
		{

			instance = this;
			IsMouseVisible = true;
			Content.RootDirectory = "Content";

			//fixed time step must be SET to false when using multithreading, framework doesn't like it otherwise
			IsFixedTimeStep = false;

			//Sets the current thread to run on the second core.
			Thread.CurrentThread.SetProcessorAffinity(new int[] {1});
			//Gamer services component.
			Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));


			new GraphicsModule();
			new InputModule();
			new StorageModule();
			new MusicModule();
			new SoundModule();
			Profiler.CreateProfilers();

			// Parsed once the modules exist, since -video changes the graphics settings.
			parseArguments(arguments);

			//Thread index 0
			mainThread = Thread.CurrentThread;
		}

		/// <summary>
		/// Additions are deferred. The object joins the list in the next Update's pre-update phase,
		/// and not while IsLoading is true.
		/// </summary>
		public void AddGameObject(GameObject gameObject)
		{
			gameObjectsAddList.Add(gameObject);
		}

		/// <summary>
		/// Removals are deferred to the next Update. There the object is cleared and then taken out
		/// of the list.
		/// </summary>
		public void RemoveGameObject(GameObject gameObject)
		{
			gameObjectsRemoveList.Add(gameObject);
		}

		public GameObject FindGameObject(string gameObjectName)
		{
			// Also searches pending additions, so an object added this frame can already be found
			// by name. Names are compared without case.
			GameObject result = gameObjects.FirstOrDefault(gameObject=>gameObject.Name.EqualsNoCase(gameObjectName));
			if (result == null)
			{
				result = gameObjectsAddList.FirstOrDefault(gameObject => gameObject.Name.EqualsNoCase(gameObjectName));
			}
			return result;
		}

		public Thread GetThread(int threadIndex)
		{
			if (threadIndex == 0)
			{
				return mainThread;
			}
			else if (threadIndex < 3)
			{
				return updateGameObjectsThreads[threadIndex - 1];
			}
			return null;
		}

		protected string extractValueFromArgument(string argument)
		{
			// Returns the text between the first and the last double quote, e.g. -scene="abc"
			// gives abc; without quotes, the text after the '=', e.g. -scene=abc gives abc.
			if (argument.IndexOf("\"") == -1)
				return argument.Substring(argument.IndexOf("=") + 1);
			return argument.Substring(argument.IndexOf("\"") + 1, argument.LastIndexOf("\"") - argument.IndexOf("\"") - 1);
		}

		protected void parseArguments(string[] arguments)
		{
			foreach(string argument in arguments)
			{
				if(argument.Equals("-trial"))
				{
					Guide.SimulateTrialMode = true;
				}
				if(argument.Equals("-video"))
				{
					GraphicsModule.Get.Graphics.IsFullScreen = false;
					TargetElapsedTime = new TimeSpan(0, 0, 0, 0, 66);
					speedModifier = 0.25f;
				}
				if(argument.StartsWith("-scene="))
				{
					string sceneName = extractValueFromArgument(argument);
				}
				if(argument.StartsWith("-screenwidth="))
				{
					int screenWidth = int.Parse(extractValueFromArgument(argument), CultureInfo.InvariantCulture.NumberFormat);
				}

			}
		}

		/**
		 * Loads the XNA standard content
		 */
		protected override void LoadContent()
		{
			//If threading is activated, it creates and start the update GameObjects threads. This
			//runs after the constructors, so a derived game can enable threading in its own.
			if(threadingEnabled)
			{
				for (int i = 0; i < NumUpdateThreads; i++)
				{
					updateGameObjectsThreads[i] = new Thread(updateGameObjects);
					updateGameObjectsThreads[i].Start();
				}
			}

			base.LoadContent();
			Fonts.LoadContent();
			GraphicsModule.Get.LoadContent();
			Controller.LoadContent();
			RenderTools.LoadContent();
			global::IndieEngine.Components.UIMenuComponent.LoadContent();
		}

		protected virtual void StartGame()
		{
			SoundModule.Get.UserSoundVolume = 0.5f;
			MusicModule.Get.UserMusicVolume = 0.5f;

			AfterCleared();
		}

		/**
		 * Unloads XNA standard content
		 */
		protected override void UnloadContent()
		{
			
				GraphicsModule.Get.UnloadContent();
				// Setting finished makes the worker loops return.
				finished = true;

			
		}

		/**
		 * Update game.
		 */
		protected override void Update(GameTime gameTime)
		{
			// Once an exception is recorded, all game logic stops for good and Draw shows the
			// crash screen instead.
			if (unhandledException == null)
			{
				try
				{
					//Wait until all update threads are finished
					while (threadingEnabled && !HaveAllUpdateThreadsFinished())
					{
						Thread.Sleep(1);
					}

					//If finish is called, game exit.
					if (finish)
					{
						// Exit still runs base.Update. It skips the rest of the frame, including
						// post-update.
						Exit();
						base.Update(gameTime);
						return;
					}


					/**********POST UPDATE**********/
					//If is not the first time.
					if (updateCounter > 0)
					{
						Profiler.start("IndieGame.PostUpdateGameObjects");

						//Game objects is updated.
						foreach (GameObject gameObject in gameObjects)
						{
							if (!isPaused || gameObject.UpdateThoughPaused)
							{
								gameObject.PostUpdate();
							}
						}
						Profiler.end("IndieGame.PostUpdateGameObjects");
					}
					else  //If is the first time.
					{
						StartGame();
					}

					updateCounter++;

					//Start next frame for the profilers.
					Profiler.nextFrame();

					/**********PRE UPDATE**********/

					Profiler.start("IndieGame.PreUpdate");

					// A requested clear runs before pending adds. Objects added by AfterCleared or
					// by the callback go into the add list, which is emptied just before they run.
					// They join the game in this same frame unless loading.
					if (afterClearedDelegate != null)
					{
						InnerClear();
					}

					if (togglePause)
					{
						isPaused = !isPaused;

						togglePause = false;
					}

					//Game objects to add added in the general game object list.
					if (!IsLoading)
					{
						foreach (GameObject gameObject in gameObjectsAddList)
						{
							gameObjects.Add(gameObject);
						}
						gameObjectsAddList.Clear();
					}

					//Game objects to remove added in the general game object list.
					foreach (GameObject gameObject in gameObjectsRemoveList)
					{
						// The object is cleared before it leaves the list.
						gameObject.Clear();
						gameObjects.Remove(gameObject);
					}
					gameObjectsRemoveList.Clear();

					//Graphics are updated.
					GraphicsModule.Get.Update(gameTime.ElapsedGameTime);

					//Input is updated.
					InputModule.Get.Update(gameTime.ElapsedGameTime);

					//Updates Music module
					MusicModule.Get.update((float)gameTime.ElapsedGameTime.TotalSeconds);

					//Updates Sound module.
					SoundModule.Get.update(gameTime.ElapsedGameTime);
					
					//Presses for game updating.
					PreUpdate();

					Profiler.end("IndieGame.PreUpdate");

					//Game objects update assignation with various threads.
					Profiler.start("IndieGame.PreUpdateGameObjects");

					//Game objects is updated.
					foreach (GameObject gameObject in gameObjects)
					{
						if (!isPaused || gameObject.UpdateThoughPaused)
						{
							gameObject.PreUpdate();
						}
					}
					Profiler.end("IndieGame.PreUpdateGameObjects");

					// Scale the frame time by SpeedModifier and cap it at 50 ms. A 100 ms frame at
					// 0.25 gives 25 ms. A 200 ms frame at 1.0 is capped to 50 ms.
					updateTime = new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * SpeedModifier));
					if (updateTime.TotalSecondsF() > 0.05f)
					{
						updateTime = TimeSpan.FromSeconds(0.05);
					}
					// Release the workers only after all pre-update work. Workers read gameObjects
					// and updateTime without locking, so neither may change until they finish.
					if(threadingEnabled)
					{
						for (int i = 0; i < NumUpdateThreads; i++)
						{
							// Clear the finished flag before releasing the worker. Otherwise a
							// wait could see the previous frame's true and pass early.
							haveUpdateGameObjectsThreadsFinished[i] = false;
							canUpdateGameObjectsThreadsWork[i] = true;
						}
					}

				}
				catch (Exception ex)
				{
					unhandledException = ex;
				}
			}

			//If threading is not enabled, update game objects here, until an exception is recorded.
			if (!threadingEnabled && unhandledException == null)
			{
				try
				{
					//Game objects is updated.

					foreach (GameObject gameObject in gameObjects)
					{
						if (!isPaused || gameObject.UpdateThoughPaused)
						{
							gameObject.Update(updateTime);
						}
					}
				}
				catch (Exception ex)
				{
					unhandledException = ex;
				}
			}

			//Wait until all update threads are finished
			while (threadingEnabled && !HaveAllUpdateThreadsFinished())
			{
				Thread.Sleep(1);
			}

			base.Update(gameTime);
		}



		/**
		 * Method for the Update GameObject threads: it updates game objects.
		 */
		private void updateGameObjects()
		{
			int threadIndex = 0;
			// Each worker finds its index by comparing itself with the thread array. Each one is
			// pinned to its own hardware thread.
			if (Thread.CurrentThread == updateGameObjectsThreads[0])
			{
				threadIndex = 0;
				Thread.CurrentThread.SetProcessorAffinity(new int[] {3});
			}
			else if (Thread.CurrentThread == updateGameObjectsThreads[1])
			{
				threadIndex = 1;
				Thread.CurrentThread.SetProcessorAffinity(new int[] {5});
			}
			else if (Thread.CurrentThread == updateGameObjectsThreads[2])
			{
				threadIndex = 2;
				Thread.CurrentThread.SetProcessorAffinity(new int[] {1});
			}

			// Start as finished so the first Update does not block waiting for a frame that was
			// never handed out.
			haveUpdateGameObjectsThreadsFinished[threadIndex] = true;

			while (!finished)
			{
				while (!canUpdateGameObjectsThreadsWork[threadIndex])
				{
					if (finished)
					{
						return;
					}
					Thread.Sleep(1);
				}

				// A worker still runs the handshake after a recorded exception. It skips the
				// update but flips its flags, so the main thread's wait loop keeps ending.
				if (unhandledException == null)
				{
					try
					{
						Profiler.start("IndieGame.UpdateGameObjects");
						foreach (GameObject gameObject in gameObjects)
						{
							// Each object is updated only by the worker whose index matches its
							// ThreadIndex.
							if (gameObject.ThreadIndex == threadIndex)
							{
								if (!isPaused || gameObject.UpdateThoughPaused)
								{
									gameObject.Update(updateTime);
								}
							}
						}
						Profiler.end("IndieGame.UpdateGameObjects");
					}
					catch (Exception ex)
					{
						unhandledException = ex;
					}
				}

				// Drop the work flag before reporting finished, so this thread only picks up work
				// again after the main thread hands out a new frame.
				canUpdateGameObjectsThreadsWork[threadIndex] = false;
				haveUpdateGameObjectsThreadsFinished[threadIndex] = true;
			}
		}

		/**
		 * Draws game.
		 */
		protected override void Draw(GameTime gameTime)
		{
			Profiler.start("IndieGame.Draw");
			if (unhandledException == null)
			{
				try
				{
					GraphicsModule.Get.Draw(gameTime.ElapsedGameTime);
					base.Draw(gameTime);
				}
				catch (Exception ex)
				{
					unhandledException = ex;
				}
			}
			// Drawn every frame after a failure. It covers the viewport in black and shows the
			// message and stack trace.
			if (unhandledException != null)
			{
				GraphicsModule.Get.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
				GraphicsModule.Get.SpriteBatch.Draw(RenderTools.WhiteSquareTexture, new Rectangle(0, 0, (int)GraphicsModule.Get.ViewportSize.X, (int)GraphicsModule.Get.ViewportSize.Y), Color.Black);
				GraphicsModule.Get.SpriteBatch.DrawString(Fonts.GetFont("small").Key, "Code 4 crash\n"
					+ "We are very sorry for your inconvinience.\n"
					+ "If you'd like to help to fix the game, please post the following data\n"
					+ "on game's Xbox forum\n"
					+ "=================================\n"
					+ CommonTools.makeStringSafe(unhandledException.Message, Fonts.GetFont("small").Key) + "\n"
					+ unhandledException.StackTrace, new Vector2(100f), Color.White);
				GraphicsModule.Get.SpriteBatch.End();
			}
			Profiler.end("IndieGame.Draw");
		}

		/**
		 * Presses for game updating.
		 */
		protected virtual void PreUpdate()
		{
		}

		protected bool HaveAllUpdateThreadsFinished()
		{
			for (int i = 0; i < NumUpdateThreads; i++)
			{
				if (!haveUpdateGameObjectsThreadsFinished[i])
				{
					return false;
				}
			}
			return true;
		}

		//Used for finish the game.
		bool finish;

		/**
			*Sets finish for to exit the game.
			*/
		public void Finish()
		{
			finish = true;
		}

		/// <summary>
		/// The clear is deferred. The callback runs at the start of the next Update, after the
		/// lists, the pause state and the graphics are reset and AfterCleared has run.
		/// </summary>
		public delegate void AfterClearedDelegate();
		public void Clear(AfterClearedDelegate afterClearedDelegate)
		{
			this.afterClearedDelegate = afterClearedDelegate;
		}
		private void InnerClear()
		{
			gameObjects.Clear();
			gameObjectsAddList.Clear();
			gameObjectsRemoveList.Clear();
			isPaused = false;
			togglePause = false;

			GraphicsModule.Get.Clear();
			AfterCleared();
			afterClearedDelegate();
			afterClearedDelegate = null;
		}

		/// <summary>
		/// Runs at game start and after every clear.
		/// </summary>
		public virtual void AfterCleared()
		{
			//Game object for debugging added.
			debugGameObject = new GameObject();
			global::IndieEngine.Components.DebugComponent debugComponent = new global::IndieEngine.Components.DebugComponent(debugGameObject);
			debugComponent.IsHidden = true;
		}
	}


	public class GraphicsModule
	{
		//Singleton instance.
		static GraphicsModule instance;

		public BloomComponent bloom;
		public DistortionComponent distortionComponent;

		//Graphics device manager.
		GraphicsDeviceManager graphics;

		//Sprite batch for drawing textures.
		SpriteBatch spriteBatch;

		//List for adding UI2D drawables.
		List<Drawable2D> addDrawableUI2DList = new List<Drawable2D>();

		//List of cameras.
		List<Camera> cameras = new List<Camera>();

		//The index of the camera that is active to render
		int activeCameraIndex = 0;

		//List of Drawable2D
		List<Drawable2D> drawablesGame2D = new List<Drawable2D>();

		//List of Drawable2D
		List<Drawable2D> drawablesUI2D = new List<Drawable2D>();

		//List of Drawable3D
		List<DrawableCustom3D> drawables3D = new List<DrawableCustom3D>();

		/**View Matrix.*/
		Matrix viewMatrix;

		/**Projection Matrix.*/
		Matrix projectionMatrix;

		/**Free camera.*/
		Camera freeCamera;

		/**Viewport*/
		Vector2 viewportSize;

		//Shadow map
		RenderTarget2D shadowMapRenderTarget;
		Texture2D shadowMap;

		/**Get accesors.*/
		public static GraphicsModule Get{get{return instance;}}
		public GraphicsDeviceManager Graphics{get{return graphics;}}
		public GraphicsDevice GraphicsDevice { get { return graphics.GraphicsDevice; } }
		public SpriteBatch SpriteBatch { get { return spriteBatch; } }
		public bool BloomEnabled { get; set; }
		/// <summary>
		/// The 3D scene: the lights and models that the games submit, and their environment.
		/// </summary>
		public SceneInterface SceneInterface { get; private set; }
		public SceneEnvironment SceneEnvironment { get; set; }
		public Vector2 D2CameraOffset { get; set; }
		/// <summary>
		/// Setting false does nothing. Setting true copies position, rotation and field of view
		/// from the current camera to the free camera and makes it active. The free camera must
		/// already be in the camera list, or the index becomes -1.
		/// </summary>
		public bool IsFreeCameraActive
		{
			get { return cameras[activeCameraIndex] == freeCamera; }

			set
			{
				if (value)
				{
					freeCamera.PosRotScaleComponent.Position =
						cameras[activeCameraIndex].PosRotScaleComponent.Position;
					freeCamera.PosRotScaleComponent.Rotation =
						cameras[activeCameraIndex].PosRotScaleComponent.Rotation;
					freeCamera.FieldOfView = cameras[activeCameraIndex].FieldOfView;
					int index = cameras.IndexOf(freeCamera);
					activeCameraIndex = index;

				}
			}
		}
		public Matrix ViewMatrix { get { return viewMatrix; } }
		public Matrix ProjectionMatrix { get { return projectionMatrix; } }
		public Vector2 ViewportSize { get { return viewportSize; } }

		/**
			 *Constructor.
			 */
		public GraphicsModule()
		{
			instance = this;
			graphics = new GraphicsDeviceManager(IndieGame.Get);
			graphics.PreferMultiSampling = true;
			graphics.PreferredBackBufferWidth = 1280;
			graphics.PreferredBackBufferHeight = 720;
			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
			
			SceneInterface = new SceneInterface();

			//Free camera init.
			freeCamera = new Camera();
			
		}

		void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
			pp.MultiSampleCount = 4;
		}

		public void AddCamera(Camera camera)
		{
			cameras.Add(camera);
		}
		public Camera GetActiveCamera()
		{
			return cameras[activeCameraIndex];
		}
		public void SetActiveCamera(Camera camera)
		{
			// A camera not in the list gives index -1.
			activeCameraIndex = cameras.IndexOf(camera);
		}

		/**
			 * Initializes device, sprite batch and sets 2D render.
			 * Usually its called by IndieGame class when the game component is loaded.
			 */
		public void LoadContent()
		{

			spriteBatch = new SpriteBatch(Get.GraphicsDevice);

			viewportSize = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);


			// The shadow map is a 2048 by 2048 single-float target with its own 24-bit depth
			// buffer.
			int shadowMapWidthHeight = 2048;

			shadowMapRenderTarget = new RenderTarget2D(GraphicsDevice, shadowMapWidthHeight,
				shadowMapWidthHeight, false, SurfaceFormat.Single, DepthFormat.Depth24);
			
			//Bloom initialization.				
			bloom = new BloomComponent(IndieGame.Get);
			bloom.Settings = new BloomComponent.BloomSettings("Subtle", 0.4f, 1.6f, 1.0f, 1f, 1f, 1f);
			bloom.LoadContent();

			//Distortion component init.
			distortionComponent = new DistortionComponent(IndieGame.Get);
			distortionComponent.LoadContent();
			distortionComponent.Visible = true;
			// The back buffer sample count is set here after the device exists. ApplyChanges
			// pushes the settings again.
			graphics.GraphicsDevice.PresentationParameters.MultiSampleCount = 8;
			graphics.ApplyChanges();
		}

		/**
			 * Frees resources.
			 */
		public void UnloadContent()
		{
		}

		/**Updates the graphics of the game.*/
		public void Update(TimeSpan timeSpan)
		{
			//Viewport recall
			viewportSize = new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
		
			viewMatrix = cameras[activeCameraIndex].GetViewMatrix();
		
			// The field of view is stored in degrees. The near plane is 0.1 and the far plane is
			// 100.
			projectionMatrix = Matrix.CreatePerspectiveFieldOfView(
				MathHelper.ToRadians(cameras[activeCameraIndex].FieldOfView), graphics.GraphicsDevice.Viewport.AspectRatio,
				0.1f, 100.0f);
		}


	

		/**
			 * Draw drawbales.
			 */
		public void Draw(TimeSpan timeSpan)
		{

			// UI additions are merged at the start of drawing and duplicates are skipped. UI
			// removals take effect at once.
			foreach (Drawable2D drawable in addDrawableUI2DList)
			{
				if (!drawablesUI2D.Contains(drawable))
				{
					drawablesUI2D.Add(drawable);
				}
			}
			addDrawableUI2DList.Clear();

			// The shadow pass draws into the shadow map, cleared to white. That pass gets the map
			// from the previous frame, and nothing on the first frame.
			GraphicsDevice.SetRenderTarget(shadowMapRenderTarget);
			GraphicsDevice.Clear(Color.White);

			DrawCustomDrawables(true);

			// Reads the finished render target as the shadow texture for the main pass below.
			shadowMap = shadowMapRenderTarget;

			GraphicsDevice.SetRenderTarget(null);
			// The back buffer is cleared to depth 1 and stencil 0.
			GraphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.DarkSlateBlue, 1, 0);

			// Bloom is off while loading.
			bool usingBloom = BloomEnabled && !IndieGame.Get.IsLoading;

			// Without bloom, distortion captures the whole scene. With bloom, bloom captures first
			// and distortion starts only after bloom has resolved.
			if (usingBloom)
			{
				bloom.BeginDraw();
			}
			else
			{
				distortionComponent.BeginDraw();
			}


			Profiler.start("GraphicsModule.DrawScene");

			Profiler.start("GraphicsModule.DrawScene");

			DrawCustomDrawables(false);

			Profiler.end("GraphicsModule.DrawScene");

			Profiler.end("GraphicsModule.DrawScene");

			//2D drawables

			Profiler.start("GraphicsModule.DrawGame2D");

			spriteBatch.Begin();
			foreach (Drawable2D drawable in drawablesGame2D)
			{
				drawable.Draw(D2CameraOffset);
			}
			spriteBatch.End();

			Profiler.end("GraphicsModule.DrawGame2D");

			Profiler.start("GraphicsModule.BloomEffect");

			if (usingBloom)
			{
				bloom.ManualDraw(false);
			}
			Profiler.end("GraphicsModule.BloomEffect");

			//Bloom draw
			if (usingBloom)
			{
				bloom.FinishDrawing();
			}

			if (usingBloom)
			{
				distortionComponent.BeginDraw();
			}

			distortionComponent.ManualDraw(timeSpan.TotalSecondsF(), usingBloom);




			Profiler.start("GraphicsModule.DrawUI2D");

			// The UI is drawn after bloom and distortion with no offset, so D2CameraOffset and the
			// post effects do not touch it.
			spriteBatch.Begin();
			foreach (Drawable2D drawable in drawablesUI2D)
			{
				drawable.Draw(Vector2.Zero);
			}
			spriteBatch.End();

			Profiler.end("GraphicsModule.DrawUI2D");


		}

		private void DrawCustomDrawables(bool renderingShadowMap)
		{
			DrawParameters drawParams = new DrawParameters();
			drawParams.isRenderingShadowMap = renderingShadowMap;
			drawParams.viewMatrix = viewMatrix;
			drawParams.projectionMatrix = projectionMatrix;
			drawParams.shadowMap = shadowMap;


			// The light view follows the camera. It looks from the camera plus (2,2,0) toward the
			// camera's XY at Z 0 minus that offset.
			var cameraPos = cameras[activeCameraIndex].PosRotScaleComponent.Position;
			var sunOffset = new Vector3(2, 2, 0);
			drawParams.lightViewMatrix = Matrix.CreateLookAt(cameraPos + sunOffset,
				new Vector3(cameraPos.X, cameraPos.Y, 0) - sunOffset, Vector3.UnitY);
			
			// The light covers a 20 by 20 box from depth 1 to 30 around that view. Casters outside
			// it get no shadow.
			drawParams.lightProjectionMatrix = Matrix.CreateOrthographic(20f, 20f, 1f, 30f);


			drawParams.lightningEnabled = true;
			drawParams.lightDirection = new Vector3(1f, 1f, 1f).NormalizedSafeCopy();
			drawParams.ambientColor = new Vector3(0.7f);
			drawParams.diffuseColor = new Vector3(0.5f);

			foreach (DrawableCustom3D drawable in drawables3D)
			{
				drawable.Draw(drawParams);
			}
		}

		/**
			 * It adds a Drawable2D to the list.
			 * @param drawable Drawable2D that will be add.
			 */
		public void AddDrawableGame2D(Drawable2D drawable)
		{
			drawablesGame2D.Add(drawable);
		}

		/**
			 * It removes a Drawable2D of the list.
			 * @param drawable Drawable2D that will be remove.
			 */
		public void RemoveDrawableGame2D(Drawable2D drawable)
		{
			drawablesGame2D.Remove(drawable);
		}

		public void AddDrawableUI2D(Drawable2D drawable)
		{
			addDrawableUI2DList.Add(drawable);
		}

		public void RemoveDrawableUI2D(Drawable2D drawable)
		{
			drawablesUI2D.Remove(drawable);
		}

		/**
			 * It adds a Drawable3D to the list.
			 * @param drawable Drawable3D that will be add.
			 */
		public void AddDrawableCustom3D(DrawableCustom3D drawable)
		{
			drawables3D.Add(drawable);
		}

		/**
			 * It removes a Drawable3D of the list.
			 * @param drawable Drawable3D that will be remove.
			 */
		public void RemoveDrawable3D(DrawableCustom3D drawable)
		{
			drawables3D.Remove(drawable);
		}

		public virtual void Clear()
		{
			drawablesUI2D.Clear();
			drawablesGame2D.Clear();
			drawables3D.Clear();
			// The first camera is kept, and it becomes the active one.
			if (cameras.Count > 1)
			{
				cameras.RemoveRange(1, cameras.Count - 1);
			}
			activeCameraIndex = 0;
			SceneInterface.Clear();
			SceneEnvironment = null;
		}

		public void SetBloomSettings(BloomComponent.BloomSettings settings)
		{
			bloom.Settings = settings;
		}

		public BloomComponent.BloomSettings GetBloomSettings()
		{
			return bloom.Settings;
		}

		public interface Drawable2D
		{
			void Draw(Vector2 screenOffset);
		}

		public interface DrawableCustom3D
		{
			void Draw(DrawParameters customDrawParameters);
		}
	}
}
