// A small stand-in for the Nuclex.Input library, written from this game's callers: an input
// manager component whose gamepads hand every query on to MonoGame's GamePad.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Nuclex.Input.Devices;

namespace Nuclex.Input {
    /// <summary>
    /// Player indices One to Eight, 0 to 7; the first four are the XInput pads.
    /// </summary>
    public enum ExtendedPlayerIndex {
        One, Two, Three, Four, Five, Six, Seven, Eight
    }

    public class InputManager : GameComponent {
        private GamePadDevice[] gamePads = new GamePadDevice[8];

        /// <summary>
        /// The game adds it to its Components, which never reads the component's Game back, so
        /// no Game is needed here; MonoGame's GamePad reads the pads without the window handle.
        /// </summary>
        public InputManager(IServiceProvider services, IntPtr windowHandle) : base(null) {
            for (int i = 0; i < gamePads.Length; i++) gamePads[i] = new GamePadDevice(i);
        }

        public GamePadDevice GetGamePad(ExtendedPlayerIndex playerIndex) {
            return gamePads[(int) playerIndex];
        }
    }
}

namespace Nuclex.Input.Devices {
    public class GamePadDevice {
        private int index;

        public GamePadDevice(int index) {
            this.index = index;
        }

        public bool IsAttached {
            get { return GamePad.GetCapabilities(index).IsConnected; }
        }

        public GamePadState GetState() {
            return GamePad.GetState(index);
        }
    }
}
