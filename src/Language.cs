using System;

namespace AkaneTheKunoichi
{
    /// <summary>
    /// The game's text table. Menus keep the text of their items and map the selected one back
    /// to its index with Index, so every text a menu shows must appear once only. Empty entries
    /// are free indexes.
    /// </summary>
    public class Language
    {
        private string[] text = new string[]
        {
            "", "",                                             // 0-1
            "Play",                                             // 2: main menu, level select
            "Resume",                                           // 3: pause menu
            "Credits",                                          // 4: main menu
            "", "",                                             // 5-6
            "Quit",                                             // 7: main menu exits, pause menu leaves play
            "Trophies",                                         // 8: main menu
            "Stage",                                            // 9: followed by " world-stage"
            "", "", "",                                         // 10-12
            "No storage device: progress will not be saved",    // 13
            "Paused",                                           // 14: pause screen title
            "Buy the full game",                                // 15: main menu, trial only
            "Not available in the trial version",               // 16
            "Defeated! Try again",                              // 17: level failed
            "Time is up! Try again",                            // 18: level failed, no time left
            "", "", "", "", "",                                 // 19-23
            "Cheats on: press any key",                         // 24: title screen
            "Press any key",                                    // 25: title screen
            "",                                                 // 26
            "Aim for her head!",                                // 27: hint after the first boss cut scene
            "",                                                 // 28
            "Options",                                          // 29: main menu
            "Resolution",                                       // 30-33: graphics menu
            "Fullscreen",
            "Filtering",
            "Apply",
            "", "", "", "", "",                                 // 34-38
            "Controls saved",                                   // 39
            "Left",                                             // 40-50: controls menu, acts 1 to 11
            "Right",
            "Up",
            "Down",
            "Jump / Confirm",
            "Back",
            "Throw kunai",
            "Ninjutsu",
            "Previous ninjutsu",
            "Next ninjutsu",
            "Pause",
            "Restore defaults",                                 // 51
            "Save controls",                                    // 52
            "", "", "",                                         // 53-55
            "Every action needs a key and a button",            // 56
            "", "", "", "", "", "", "", "", "",                 // 57-65
            "The Journey Begins",                               // 66-79: trophy name, then its description
            "Finish the prologue.",
            "Kimono Piece",
            "Find a piece of the kimono.",
            "Untouchable",
            "Finish a stage without getting hurt.",
            "Empty Hands",
            "Finish a stage without throwing a kunai.",
            "Hiromi Defeated",
            "Defeat Hiromi.",
            "The End",
            "Finish the game.",
            "Whole Kimono",
            "Finish the game with every kimono piece.",
            "", "", "", "", "", "", "", "", "", "",             // 80-89
            "Music",                                            // 90-93: options menu
            "Sound",
            "Graphics",
            "Controls",
            "On",                                               // 94-95: options and graphics values
            "Off",
            "Locked",                                           // 96: level select
            "Keep these settings?",                             // 97-98: apply confirm
            "The previous settings return in {0} s",
            "Keyboard",                                         // 99-102: controls menu
            "Joystick",
            "Press a key",
            "Press a button",
            "Made by the game's original authors",              // 103-105: credits
            "Built with MonoGame",
            "Thank you for playing!",
        };

        public string Item(int n)
        {
            return text[n];
        }

        /// <summary>
        /// Returns the index of the given text, or -1 when the table does not hold it.
        /// </summary>
        public int Index(string s)
        {
            return Array.IndexOf(text, s);
        }
    }
}
