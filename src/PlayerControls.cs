/*
 * Builds the game's five gameplay actions in code, each bound to a keyboard key and a gamepad
 * control, with Move combining the left stick and a WASD composite. Enable and Disable on
 * PlayerControls pass to the Gameplay map, which loops over the actions. An action reads zero and
 * ignores presses until it is enabled.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as Unity generates them from the Gameplay action map.
/// </summary>
public class PlayerControls
{
    public GameplayActions Gameplay { get; } = new GameplayActions();

    public void Enable() => Gameplay.Enable();

    public void Disable() => Gameplay.Disable();

    public class GameplayActions
    {
        public InputAction Move { get; } = new InputAction("Move", "<Gamepad>/leftStick");
        public InputAction Start { get; } = new InputAction("Start", "<Keyboard>/enter");
        public InputAction HuntStance { get; } = new InputAction("HuntStance", "<Keyboard>/q");
        public InputAction RunStance { get; } = new InputAction("RunStance", "<Keyboard>/leftShift");
        public InputAction SpecialAbility { get; } = new InputAction("SpecialAbility", "<Keyboard>/space");

        public GameplayActions()
        {
            // Each part adds a unit direction, and held parts are summed and normalized, so W held
            // with D reads about (0.71, 0.71).
            Move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w")
                .With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a")
                .With("Right", "<Keyboard>/d");
            Start.AddBinding("<Gamepad>/start");
            HuntStance.AddBinding("<Gamepad>/buttonWest");
            RunStance.AddBinding("<Gamepad>/buttonEast");
            SpecialAbility.AddBinding("<Gamepad>/buttonSouth");
        }

        /// <summary>
        /// A fresh array on each read; it lists every action, so a new action must be added here to
        /// be enabled or disabled.
        /// </summary>
        private InputAction[] Actions => new[] { Move, Start, HuntStance, RunStance, SpecialAbility };

        public void Enable()
        {
            foreach (InputAction action in Actions) action.Enable();
        }

        public void Disable()
        {
            foreach (InputAction action in Actions) action.Disable();
        }
    }
}
