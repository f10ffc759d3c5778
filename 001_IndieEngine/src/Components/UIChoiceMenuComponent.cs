/*
 * Builds a vertical menu of text options inside a centered group, each optionally backed by an
 * image, with a tooltip text at the top right. Each option is registered for traversal by
 * UIMenuComponent and fires its accept action through the menu's action handling. Selecting an
 * option reports an indexed action string, which ProcessAction turns back into a tooltip lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using IndieEngine.Components;
using Microsoft.Xna.Framework;
using IndieEngine.Components.D2;

namespace IndieEngine.Components
{
    public class UIChoiceMenuComponent : UIMenuComponent{

        /// <summary>
        /// Vertical spacing between consecutive options.
        /// </summary>
        private const float OptionHeight = 50;

        private D2Group optionsGroup;

        /// <summary>
        /// Option groups by index; index i matches tooltipTexts[i] and the action string
        /// selected_option_i.
        /// </summary>
        protected List<D2Group> options = new List<D2Group>();

        Texture2D optionBackground = null;

        List<String> tooltipTexts = new List<string>();

        D2Text tooltip = null;

        public UIChoiceMenuComponent(GameObject owner, Texture2D optionBackground)
            : base(owner)
        {
            this.optionBackground = optionBackground;



            optionsGroup = new D2Group(Root);
            optionsGroup.AlignToCenter();

            tooltip = new D2Text(Root);
            tooltip.VerticalAlignment = D2Group.VerticalAlignmentType.Top;
            tooltip.HorizontalAlignment = D2Group.HorizontalAlignmentType.Right;
            tooltip.Size = new Vector2(600, 360);
            tooltip.SetFont("small");
        }




        /// <summary>
        /// Add an option to the choice menu
        /// </summary>
        /// <param name="text"></param>
        /// <param name="acceptAction">action to be executed after selection</param>
        public void AddOption(String text, String acceptAction, String tooltipText)
        {
            D2Group group = new D2Group(optionsGroup);
            // Options stack from y -100 in steps of OptionHeight: the first sits at -100 and the
            // third (Count 2) at 0.
            group.Position = (options.Count) * new Vector2(0, OptionHeight) + new Vector2(0, -100);
            AddToTraversionList(group);
            group.AddOnKeyPressedAction((int)UIMenuComponent.MenuGameActionID.Accept, acceptAction);
            // Uses the count before the Add below, so the number equals this option's index in
            // options.
            group.OnSelectAction = "selected_option_" + options.Count;
            options.Add(group);
            group.AlignToCenter();
            tooltipTexts.Add(tooltipText);

            if (optionBackground != null)
            {
                //image for the button
                D2Image image = new D2Image(group, optionBackground);
                image.Scale = 0.7f;
                image.AlignToCenter();
            }



            //textfield
            D2Text textField = new D2Text(group, text);
            textField.Position = new Vector2(-5, 0);
            textField.AlignToCenter();
            textField.SetFont("small");

            D2Animation selectedAnimation = D2AnimationFactory.CreateBouncingSelectedAnimation();
            D2AnimationFactory.AddColorChangeSelectedAnimation(selectedAnimation);
            selectedAnimation.Target = group;
            // Slot 1 of the animation's TargetOverrides points at the text field, while Target is
            // the whole group.
            selectedAnimation.TargetOverrides[1] = textField;
            group.SelectedAnimation = selectedAnimation;

            D2Animation deselectedAnimation = D2AnimationFactory.CreateBouncingDeselectedAnimation();
            deselectedAnimation.Target = group;
            deselectedAnimation.TargetOverrides[1] = textField;
            group.DeselectedAnimation = deselectedAnimation;
            D2AnimationFactory.AddColorChangeDeselectedAnimation(deselectedAnimation);
        }

        public void RemoveOption(int index)
        {
            // The option stays in options and tooltipTexts so that the indices in
            // selected_option_N strings remain valid; instead it is hidden and taken out of
            // traversal.
            options[index].IsHidden = true;
            RemoveFromTraversionList(options[index]);
            // Options at or after index move up by OptionHeight to close the gap, and earlier ones
            // keep their position; the removed option moves too but is hidden.
            for (int i = 0; i < options.Count; i++)
            {
                if (i < index)
                {
                    options[i].Position += new Vector2(0f, 0f);
                }
                else
                {
                    options[i].Position += new Vector2(0f, -OptionHeight);
                }
            }
        }

        protected override void ProcessAction(string action)
        {
            base.ProcessAction(action);

            if (action.StartsWith("selected_option_"))
            {
                // The option index is read from the action string with CommonTools.ParseInt and
                // used to show the matching tooltip.
                int selectedIndex = CommonTools.ParseInt(action);
                tooltip.SetText(tooltipTexts[selectedIndex]);
            }
        }

    }
}
