/*
 * Defines an InControl action set naming every standard gamepad control plus the mouse left
 * button, Submit and Cancel, and a factory that gives them default bindings. The constructor
 * registers each single action and then builds the stick and d-pad axes from their four
 * directional actions. CreateWithDefaultBindings binds most actions to the InputControlType of the
 * same name. It binds Start and Back according to the active device's name, and reruns that step
 * whenever InControl reports a new active device. Submit and Cancel reuse the Action1 and Action2
 * controls, so one press fires both the face-button action and the menu action.
 */
namespace Controller
{
    using InControl;

    public class PlayerActions : PlayerActionSet
    {
        /// <summary>
        /// Directional actions are kept as separate fields because the axis actions below are
        /// composed from them and read their values.
        /// </summary>
        public PlayerAction LeftStickUp;
        public PlayerAction LeftStickDown;
        public PlayerAction LeftStickLeft;
        public PlayerAction LeftStickRight;
        /// <summary>
        /// Composite of the four left-stick directions; read as a 2D vector.
        /// </summary>
        public PlayerTwoAxisAction LeftStick;
        public PlayerOneAxisAction LeftStickX;
        public PlayerOneAxisAction LeftStickY;
        public PlayerAction LeftStickButton;
        public PlayerAction RightStickUp;
        public PlayerAction RightStickDown;
        public PlayerAction RightStickLeft;
        public PlayerAction RightStickRight;
        public PlayerTwoAxisAction RightStick;
        public PlayerOneAxisAction RightStickX;
        public PlayerOneAxisAction RightStickY;
        public PlayerAction RightStickButton;
        public PlayerAction DPadUp;
        public PlayerAction DPadDown;
        public PlayerAction DPadLeft;
        public PlayerAction DPadRight;
        public PlayerTwoAxisAction DPad;
        public PlayerOneAxisAction DPadX;
        public PlayerOneAxisAction DPadY;
        public PlayerAction LeftTrigger;
        public PlayerAction RightTrigger;
        public PlayerAction LeftBumper;
        public PlayerAction RightBumper;
        public PlayerAction Action1;
        public PlayerAction Action2;
        public PlayerAction Action3;
        public PlayerAction Action4;
        public PlayerAction Start;
        public PlayerAction Back;

        public PlayerAction MouseLeftButton;

        public PlayerAction Submit;
        public PlayerAction Cancel;

        public PlayerActions()
        {
            // The string is the action's name within the set; the composite axes below take action
            // references, not names.
            LeftStickUp = CreatePlayerAction("LeftStickUp");
            LeftStickDown = CreatePlayerAction("LeftStickDown");
            LeftStickLeft = CreatePlayerAction("LeftStickLeft");
            LeftStickRight = CreatePlayerAction("LeftStickRight");
            // InControl's argument order is negative X, positive X, negative Y, positive Y, so
            // pushing up yields positive Y and pushing left yields negative X.
            LeftStick = CreateTwoAxisPlayerAction(LeftStickLeft, LeftStickRight, LeftStickDown, LeftStickUp);
            // One-axis composite: Left gives -1 and Right gives +1.
            LeftStickX = CreateOneAxisPlayerAction(LeftStickLeft, LeftStickRight);
            // Down gives -1 and Up gives +1.
            LeftStickY = CreateOneAxisPlayerAction(LeftStickDown, LeftStickUp);
            LeftStickButton = CreatePlayerAction("LeftStickButton");
            RightStickUp = CreatePlayerAction("RightStickUp");
            RightStickDown = CreatePlayerAction("RightStickDown");
            RightStickLeft = CreatePlayerAction("RightStickLeft");
            RightStickRight = CreatePlayerAction("RightStickRight");
            RightStick = CreateTwoAxisPlayerAction(RightStickLeft, RightStickRight, RightStickDown, RightStickUp);
            RightStickX = CreateOneAxisPlayerAction(RightStickLeft, RightStickRight);
            RightStickY = CreateOneAxisPlayerAction(RightStickDown, RightStickUp);
            RightStickButton = CreatePlayerAction("RightStickButton");
            DPadUp = CreatePlayerAction("DPadUp");
            DPadDown = CreatePlayerAction("DPadDown");
            DPadLeft = CreatePlayerAction("DPadLeft");
            DPadRight = CreatePlayerAction("DPadRight");
            DPad = CreateTwoAxisPlayerAction(DPadLeft, DPadRight, DPadDown, DPadUp);
            DPadX = CreateOneAxisPlayerAction(DPadLeft, DPadRight);
            DPadY = CreateOneAxisPlayerAction(DPadDown, DPadUp);
            LeftTrigger = CreatePlayerAction("LeftTrigger");
            RightTrigger = CreatePlayerAction("RightTrigger");
            LeftBumper = CreatePlayerAction("LeftBumper");
            RightBumper = CreatePlayerAction("RightBumper");
            Action1 = CreatePlayerAction("Action1");
            Action2 = CreatePlayerAction("Action2");
            Action3 = CreatePlayerAction("Action3");
            Action4 = CreatePlayerAction("Action4");
            Start = CreatePlayerAction("Start");
            Back = CreatePlayerAction("Back");

            MouseLeftButton = CreatePlayerAction("MouseLeftButton");
            Submit = CreatePlayerAction("Submit");
            Cancel = CreatePlayerAction("Cancel");
        }

        /// <summary>
        /// Builds a fresh set and attaches the default bindings; each call also subscribes another
        /// handler to InputManager.OnActiveDeviceChanged.
        /// </summary>
        public static PlayerActions CreateWithDefaultBindings()
        {
            var playerActions = new PlayerActions();

            playerActions.LeftStickUp.AddDefaultBinding(InputControlType.LeftStickUp);
            playerActions.LeftStickDown.AddDefaultBinding(InputControlType.LeftStickDown);
            playerActions.LeftStickLeft.AddDefaultBinding(InputControlType.LeftStickLeft);
            playerActions.LeftStickRight.AddDefaultBinding(InputControlType.LeftStickRight);
            playerActions.LeftStickButton.AddDefaultBinding(InputControlType.LeftStickButton);

            playerActions.RightStickUp.AddDefaultBinding(InputControlType.RightStickUp);
            playerActions.RightStickDown.AddDefaultBinding(InputControlType.RightStickDown);
            playerActions.RightStickLeft.AddDefaultBinding(InputControlType.RightStickLeft);
            playerActions.RightStickRight.AddDefaultBinding(InputControlType.RightStickRight);
            playerActions.RightStickButton.AddDefaultBinding(InputControlType.RightStickButton);

            playerActions.DPadUp.AddDefaultBinding(InputControlType.DPadUp);
            playerActions.DPadDown.AddDefaultBinding(InputControlType.DPadDown);
            playerActions.DPadLeft.AddDefaultBinding(InputControlType.DPadLeft);
            playerActions.DPadRight.AddDefaultBinding(InputControlType.DPadRight);

            playerActions.LeftTrigger.AddDefaultBinding(InputControlType.LeftTrigger);
            playerActions.RightTrigger.AddDefaultBinding(InputControlType.RightTrigger);
            playerActions.LeftBumper.AddDefaultBinding(InputControlType.LeftBumper);
            playerActions.RightBumper.AddDefaultBinding(InputControlType.RightBumper);

            playerActions.Action1.AddDefaultBinding(InputControlType.Action1);
            playerActions.Action2.AddDefaultBinding(InputControlType.Action2);
            playerActions.Action3.AddDefaultBinding(InputControlType.Action3);
            playerActions.Action4.AddDefaultBinding(InputControlType.Action4);

            // Closure over playerActions, so each device change rewires this specific set's Start
            // and Back.
            var rebind = new Rebind((device) =>
            {
                // Clearing first keeps bindings from piling up across repeated device changes; it
                // also removes any custom Start or Back binding.
                playerActions.Start.ClearBindings();
                playerActions.Back.ClearBindings();

                // Escape is re-added on every rebind, so the keyboard can always reach Start
                // whatever the pad.
                playerActions.Start.AddDefaultBinding(Key.Escape);
                // Case-insensitive match that needs both words: "Xbox One Controller" matches,
                // "Xbox 360 Controller" does not and falls through to the generic branch.
                if (device.Name.ToLower().Contains( "xbox" ) && device.Name.ToLower().Contains( "one" ))
                {
                    UnityEngine.Debug.Log( "PlayerActions: Xbox one XBOXONE" );
                    playerActions.Start.AddDefaultBinding(InputControlType.Menu);
                    playerActions.Back.AddDefaultBinding(InputControlType.View);
                }
                else if (device.Name.ToLower().Contains("playstation"))
                {
                    UnityEngine.Debug.Log( "PlayerActions: PLAYSTATION" );
                    // Options and Share are the PlayStation names for the menu and select buttons.
                    playerActions.Start.AddDefaultBinding(InputControlType.Options);
                    playerActions.Back.AddDefaultBinding(InputControlType.Share);
                    // The touchpad tap is a second Back binding here, but a Start binding in the
                    // generic branch.
                    playerActions.Back.AddDefaultBinding(InputControlType.TouchPadTap);
                }
                else
                {
                    UnityEngine.Debug.Log( "PlayerActions: OTHER, Name: " + device.Name );
                    // Unrecognised devices get Start, touchpad tap and View all mapped to Start,
                    // and only Back mapped to Back.
                    playerActions.Start.AddDefaultBinding(InputControlType.Start);
                    playerActions.Start.AddDefaultBinding(InputControlType.TouchPadTap);
                    playerActions.Start.AddDefaultBinding(InputControlType.View);
                    playerActions.Back.AddDefaultBinding(InputControlType.Back);
                }
            });

            // Applies the device rules once immediately, since the event below only fires on later
            // changes.
            rebind(InputManager.ActiveDevice);
            InputManager.OnActiveDeviceChanged += (device) =>
            {
                rebind(device);
            };

            // The mouse binding sits outside the rebind closure, so it is never cleared.
            playerActions.MouseLeftButton.AddDefaultBinding(Mouse.LeftButton);

            // Submit shares Action1's control, so a single Action1 press also reports Submit.
            playerActions.Submit.AddDefaultBinding(InputControlType.Action1);
            playerActions.Cancel.AddDefaultBinding(InputControlType.Action2);

            return playerActions;
        }

        /// <summary>
        /// Named delegate type so the same rebind logic can be called once directly and again from
        /// the device-change handler.
        /// </summary>
        private delegate void Rebind(InputDevice inputDevice);
    }
}
