/*
 * Drives a menu of UI elements from controller input. Each Update reads the menu's own controller
 * or the main controller, moves a selection index through traversionList along one axis with
 * wraparound, and runs the selected element's key actions. Selection changes call
 * OnElementSelected and OnElementDeselected, which play the element's animations, a sound and any
 * select or deselect action. Every action arrives as a string at the virtual ProcessAction, which
 * subclasses override. LoadContent declares the menu game actions that Update queries, and a menu
 * starts disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndieEngine.Components.D2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using IndieEngine;
namespace IndieEngine.Components{
    /// <summary>
    /// Simple menu that supports menus with 2 dimensions
    /// </summary>
    public class UIMenuComponent : D2Component{
	

        //controller of this menu. If null the main controller will be used
        private Controller controller = null;

        /// <summary>
        /// Vertical reads MoveY and Horizontal reads MoveX; no other axis is read.
        /// </summary>
        protected TraversionAxis traversionAxis = TraversionAxis.Vertical;

        /// <summary>
        /// When set, Update turns ControlEnabled on once no animations are running, then clears
        /// this flag.
        /// </summary>
        private bool enableControlWhenAnimationsFinished = false;

        public bool EnableControlWhenAnimationsFinished
        {
            get { return enableControlWhenAnimationsFinished; }
            set { enableControlWhenAnimationsFinished = value; }
        }

        /// <summary>
        /// Game action IDs registered with Controller in LoadContent and used as keys in
        /// OnKeyPressedActions.
        /// </summary>
        public enum MenuGameActionID : int
        {
            MoveX = 113730,
            MoveY = 113731,
            Accept = 113732,
            Back = 113733
        }

        public enum TraversionAxis : int
        {
            Vertical = 0,
            Horizontal = 1
        }



        /// <summary>
        /// Index into traversionList, or -1 when nothing is selected; the next Update with a
        /// non-empty list then selects item 0.
        /// </summary>
        protected int selectedItem = -1;
        protected List<D2Element> traversionList = new List<D2Element>();

        private bool controlEnabled = true;
        /// <summary>
        /// Whether actions are enabled
        /// </summary>
        public bool ControlEnabled
        {
            get { return controlEnabled; }
            set { controlEnabled = value; }
        }


        /// <summary>
        /// Controller for this menu. If null the main controller will be used
        /// </summary>
        public Controller Controller
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Button highlighting sound
        /// </summary>
        public SoundEffect SelectionSound { get; set; }






       /// <summary>
       /// Construct a UIMenuComponent
       /// </summary>
       /// <param name="owner">The owner of this component</param>
       public UIMenuComponent(GameObject owner)
            : base(owner, true)
        {
            //will be enabled manually
            Enabled = false;
            enabled = false;
        }



        public static void LoadContent()
        {
            Controller.DeclareGameAction((int)MenuGameActionID.MoveX);
            Controller.AddControlEntry((int)MenuGameActionID.MoveX, (int)Controller.ControlKey.KeyboardAD);
            Controller.AddControlEntry((int)MenuGameActionID.MoveX, (int)Controller.ControlKey.KeyboardArrowsLeftRight);
            Controller.AddControlEntry((int)MenuGameActionID.MoveX, (int)Controller.ControlKey.PadDirectionalAxisX);
            Controller.AddControlEntry((int)MenuGameActionID.MoveX, (int)Controller.ControlKey.PadLeftStickAxisX);

            Controller.DeclareGameAction((int)MenuGameActionID.MoveY);
            Controller.AddControlEntry((int)MenuGameActionID.MoveY, (int)Controller.ControlKey.KeyboardWS);
            Controller.AddControlEntry((int)MenuGameActionID.MoveY, (int)Controller.ControlKey.PadDirectionalAxisY);
            Controller.AddControlEntry((int)MenuGameActionID.MoveY, (int)Controller.ControlKey.PadLeftStickAxisY);
            Controller.AddControlEntry((int)MenuGameActionID.MoveY, (int)Controller.ControlKey.KeyboardArrowsUpDown);

            Controller.DeclareGameAction((int)MenuGameActionID.Accept);
            // Space and Escape are bound by adding the key code to Controller.ControlKey.Keyboard.
            Controller.AddControlEntry((int)MenuGameActionID.Accept, (int)Controller.ControlKey.Keyboard + (int)Keys.Space);
            Controller.AddControlEntry((int)MenuGameActionID.Accept, (int)Controller.ControlKey.PadA);

            Controller.DeclareGameAction((int)MenuGameActionID.Back);
            Controller.AddControlEntry((int)MenuGameActionID.Back, (int)Controller.ControlKey.Keyboard + (int)Keys.Escape);
            Controller.AddControlEntry((int)MenuGameActionID.Back, (int)Controller.ControlKey.PadB);
        }




        /// <summary>
        /// Update the menu and react on key-presses
        /// </summary>
        /// <param name="timeSpan">time passed</param>
        public override void Update(TimeSpan timeSpan)
        {
            // Animations advance and finished ones are removed first, so the check below sees this
            // frame's count.
            base.Update(timeSpan);


            // Only running animations are counted; ones just queued by PlayAnimation are not in
            // playedAnimations until PreUpdate.
            if (EnableControlWhenAnimationsFinished && playedAnimations.Count == 0)
            {
                EnableControlWhenAnimationsFinished = false;
                ControlEnabled = true;
            }



            if (controlEnabled)
            {
                // A Controller set on this menu takes precedence; otherwise the main controller
                // from InputModule is read.
                Controller menuController = Controller != null ? Controller : InputModule.Get.MainController;

                // Back is handled before traversal and also when the list is empty.
                if (menuController.getBool((int)MenuGameActionID.Back, true))
                {
                    ProcessAction("menu_back");
                }


                if (traversionList.Count > 0)
                {
                    if (selectedItem == -1)
                    {
                        selectedItem = 0;
                        OnElementSelected(traversionList[selectedItem]);
                    }

                    int axisChange = 0;
                    if (traversionAxis == TraversionAxis.Horizontal)
                        axisChange = menuController.GetAxisChange((int)MenuGameActionID.MoveX);
                    if (traversionAxis == TraversionAxis.Vertical)
                        axisChange = -menuController.GetAxisChange((int)MenuGameActionID.MoveY);

                    if (axisChange != 0)
                    {

                        OnElementDeselected(traversionList[selectedItem]);

                        // CommonTools.positiveMod wraps the index at both ends of the list. With a
                        // single item the index stays the same, but the element is still
                        // deselected and reselected, which replays its animations and sound.
                        if (traversionList.Count > 1)
                            selectedItem = CommonTools.positiveMod(selectedItem + axisChange, traversionList.Count);

                        OnElementSelected(traversionList[selectedItem]);


                    }

                    // Key actions come from whichever element is selected after any move made this
                    // frame.
                    List<KeyValuePair<int, string>> actions = traversionList[selectedItem].OnKeyPressedActions;

                    if (actions != null)
                    {
                        foreach (KeyValuePair<int, string> pair in actions)
                        {
                            // Each pair maps a game action ID to an action string, and every
                            // action the controller reports this frame is processed, in list
                            // order.
                            if (menuController.getBool(pair.Key, true))
                            {
                                ProcessAction(pair.Value);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Called if the given element is being selected
        /// </summary>
        /// <param name="element">selected element</param>
        protected virtual void OnElementSelected(D2Element element)
        {
            element.OnSelected();

            if (SelectionSound != null)
                SoundModule.Get.playSingleSound(SelectionSound, 1f);


            // The select action is processed before the animation is queued; UIChoiceMenuComponent
            // uses it to update its tooltip.
            if (element.OnSelectAction != null)
                ProcessAction(element.OnSelectAction);

            // Starting the selected animation finishes the deselected one at once, so the two
            // never run together on one element; OnElementDeselected does the reverse.
            if (element.SelectedAnimation != null)
            {
                PlayAnimation(element.SelectedAnimation);
                if (element.DeselectedAnimation != null)
                    element.DeselectedAnimation.FinishNow();
            }
        }

        /// <summary>
        /// Called if the given element is being deselected
        /// </summary>
        /// <param name="element">deselected element</param>
        protected virtual void OnElementDeselected(D2Element element)
        {
            element.OnDeselected();

            if (element.OnDeselectAction != null)
                ProcessAction(element.OnDeselectAction);

            if (element.DeselectedAnimation != null)
            {
                PlayAnimation(element.DeselectedAnimation);
                if (element.SelectedAnimation != null)
                    element.SelectedAnimation.FinishNow();
            }
        }

        /// <summary>
        /// Add a group to the menu components traversion list if ability to recieve selections
        /// </summary>
        /// <param name="element"></param>
        public void AddToTraversionList(D2Element element)
        {
            traversionList.Add(element);
        }

        /// <summary>
        /// Remove a group from the traversion list
        /// </summary>
        /// <param name="element"></param>
        public void RemoveFromTraversionList(D2Element element)
        {
            // Keeps selectedItem on the same element: removing the selected element clears the
            // selection, and removing an earlier one shifts the index down. Example: [A, B, C]
            // with C selected (index 2); removing A leaves [B, C] with index 1, still C.
            if (selectedItem != -1)
            {
                if (element == traversionList[selectedItem])
                {
                    selectedItem = -1;
                }
                else if (selectedItem > traversionList.IndexOf(element))
                    selectedItem--;
            }
            traversionList.Remove(element);
        }

        /// <summary>
        /// is called once a custom action needs processing
        /// </summary>
        /// <param name="action">name of the action</param>
        protected virtual void ProcessAction(String action)
        {

        }

        /// <summary>
        /// Resets the selection in the default state.
        /// </summary>
        public virtual void ResetSelectionToDefault()
        {
            // The previous element gets no deselect callback here; the next Update selects item 0
            // and runs its select callback.
            selectedItem = -1;
        }
    }
}
