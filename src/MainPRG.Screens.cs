using System;
using Microsoft.Xna.Framework;

namespace AkaneTheKunoichi
{
    public partial class MainPRG : Game
    {
        #region Draw screens

        protected override void Draw(GameTime gameTime)
        {
            long current_time = Cx.CurrentTime();

            Cx.Clear3d(0x000000ff);
            UpdateOverlayText(current_time);

            if (game_phase > NO_GAME)
            {
                // DrawScreen opens and closes its own batches.
                DrawScreen(current_time, gameTime);
                Cx.SpriteDrawBegin();
                if (Cx.Pause) DrawPause();
            }
            else
            {
                Cx.SpriteDrawBegin();
                if (menu_phase != MENU_LOAD_SAVE) DrawMapBackground(current_time, false);
                DrawMenus(current_time);
            }

            // A trophy won in play, or the one selected in the trophies menu.
            DrawTrophy(current_time);
            if (DrawInfoText_text != "") DrawInfoText();
            DrawFullscreenMask();
            Cx.SpriteDrawEnd();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Ends the open batch and opens one slid to the left by the part of MAX_MENU_BLEND still
        /// missing, so a menu slides in as it fades in and out as it fades out.
        /// </summary>
        void DrawMenuBegin(float blend)
        {
            float k = 1 - blend / MAX_MENU_BLEND;

            Cx.SpriteDrawEnd();
            Matrix.CreateTranslation(-k * k * 960 * 1000, 0, 0, out DrawMenuBegin_a);
            Matrix.Multiply(ref DrawMenuBegin_a, ref Cx.spriteBatch_matrix, out DrawMenuBegin_b);
            Cx.SpriteDrawBegin(ref DrawMenuBegin_b);
        }

        /// <summary>
        /// Leaves a batch with the base matrix open on return, as it is on entry.
        /// </summary>
        void DrawMenus(long current_time)
        {
            if (menu_phase == MENU_SHOW_LOGO) { DrawLogoIntro(current_time); return; }
            if (menu_phase == MENU_INTRO) { DrawIntro(current_time); return; }
            if (menu_phase < MENU_MAIN || menu_phase == MENU_TRIAL_PROMO) return;

            DrawMenuBegin(menu_blend);
            if (menu_phase == MENU_MAIN) DrawMenuMain(current_time);
            if (menu_phase == MENU_SELECT_LEVEL) DrawMenuSelectLevel(current_time);
            if (menu_phase == MENU_SHOW_TROPHIES) DrawMenuShowTrophies();
            if (menu_phase == MENU_OPTIONS) DrawMenuOptions();
            if (menu_phase == MENU_GRAPHICS) DrawMenuGraphics();
            if (menu_phase == MENU_APPLY_CONFIRM) DrawMenuApplyConfirm();
            if (menu_phase == MENU_CONTROLS) DrawMenuControls();
            if (menu_phase == MENU_SHOW_CREDITS) DrawMenuShowGeneric();
            Cx.SpriteDrawEnd();
            Cx.SpriteDrawBegin();
        }

        /// <summary>
        /// TextRight with the outline of DrawTextWithBlackBorder: the text ends at x, its bottom at
        /// y.
        /// </summary>
        void DrawTextRightWithBlackBorder(int nfont, string text, float x, float y, uint color_rgba)
        {
            float d = (nfont > 2) ? 2 : 1;
            Cx.ColorInit(ref DrawTextWithBlackBorder_color, color_rgba, 0, 0, 0, 1);
            Cx.TextRight(nfont, text, x + d, y - d, 0, DrawTextWithBlackBorder_color);
            Cx.TextRight(nfont, text, x + d, y + d, 0, DrawTextWithBlackBorder_color);
            Cx.TextRight(nfont, text, x - d, y - d, 0, DrawTextWithBlackBorder_color);
            Cx.TextRight(nfont, text, x - d, y + d, 0, DrawTextWithBlackBorder_color);
            Cx.ColorInit(ref DrawTextWithBlackBorder_color, color_rgba, 1, 1, 1, 1);
            Cx.TextRight(nfont, text, x, y, 0, DrawTextWithBlackBorder_color);
        }

        /// <summary>
        /// A value at the right edge of menu row i, in the row's colour.
        /// </summary>
        void DrawMenuValue(int i, string text, float y_base, float y_offset)
        {
            DrawTextRightWithBlackBorder(3, text, Canv.MaxXSafe, y_base + i * y_offset + 38, (i == menu_item_selected) ? 0xffe400ff : 0xa0a0a0ff);
        }

        string OnOff(bool isOn)
        {
            return language.Item(isOn ? 94 : 95).ToUpper();
        }

        void DrawTextCentered(int nfont, string text, float y, uint color_rgba)
        {
            DrawTextWithBlackBorder(nfont, text, Canv.MaxXH - Cx.TextWidth(nfont, text, 0) / 2, y, color_rgba, 0);
        }

        void DrawMenuSelectLevel(long current_time)
        {
            int i;
            float x, k;
            bool isUnlocked = isLevelUnlocked(actual_world, actual_stage);

            DrawMenuTitle(language.Item(9) + " " + actual_world + "-" + actual_stage, 54, menu_blend);
            Cx.DrawSprite(id_select_level_plate, 192, 118, 576, 368, 0xffffffff);

            // A new world's art slides in from the right over 500 ms.
            k = Cx.Clamp((current_time - DrawMenuSelectLevel_world_start_time) / 5f, 0, 100);
            x = blend(960, 224, k);
            Cx.DrawSpriteCropped(id_level_intro_world + actual_world - 1, x, 134, 512, 224, 0, 0, 512, 224, isUnlocked ? 0xffffffff : 0x404040ff);
            if (!isUnlocked) DrawTextCentered(3, language.Item(96).ToUpper(), 222, 0xff4040ff);

            // Taken pieces use the right half of the sheet, as in the HUD.
            for (i = 0; i < 3; i++)
            {
                Cx.DrawSpriteCropped(id_kimono_piece, 392 + i * 64, 398, 48, 48, wasKimonoPieceTaken(actual_world, actual_stage, i) ? 48 : 0, 0, 48, 48, 0xffffffff);
            }
        }

        void DrawTrophyIcon(int n, float x, float y, float k)
        {
            Cx.DrawSprite(isTrophyWon(n) ? id_trophy_taken : id_trophy_untaken, x, y, DrawTrophyIcon_SIZE * k, DrawTrophyIcon_SIZE * k, 0xffffffff);
        }

        void DrawMenuShowTrophies()
        {
            int i;

            DrawMenuTitle(language.Item(8), 54, menu_blend);
            DrawMenu(134, 48, menu_blend);
            for (i = 0; i < menu_n_item; i++)
            {
                DrawTrophyIcon(i, 96 - DrawTrophyIcon_SIZE - 8, 134 + i * 48 + 8, 1);
            }
        }

        /// <summary>
        /// The plate slides in from the right during the first second of SHOW_TROPHY_DELAY and
        /// out during the last; the trophies menu holds the clock halfway while fully faded in.
        /// </summary>
        void DrawTrophy(long current_time)
        {
            if (DrawTrophy_n < 0) return;
            long t = current_time - DrawTrophy_start_time;
            if (t < 0 || t > SHOW_TROPHY_DELAY) return;

            float x = blend(960, 448, Math.Min(100, Math.Min(t, SHOW_TROPHY_DELAY - t) / 10f));
            float y = 368;
            Cx.DrawSprite(id_trophy_info_plate, x, y, 416, 96, 0xffffffff);
            DrawTrophyIcon(DrawTrophy_n, x + 16, y + 16, 64f / DrawTrophyIcon_SIZE);
            // Names are the even strings from 66, each followed by its description.
            DrawTextWithBlackBorder(id_FONT_WHITE, language.Item(66 + DrawTrophy_n * 2).ToUpper(), x + 96, y + 16, 0xffe400ff, 0);
            DrawTextWithBlackBorder(id_FONT_SMALLEST, language.Item(67 + DrawTrophy_n * 2), x + 96, y + 52, 0xffffffff, 0);
        }

        void DrawMenuOptions()
        {
            DrawMenuTitle(language.Item(29), 54, menu_blend);
            DrawMenu(134, 64, menu_blend);
            DrawMenuValue(0, OnOff(sound.isPlayMusicAllowed), 134, 64);
            DrawMenuValue(1, OnOff(sound.isPlaySoundFXAllowed), 134, 64);
        }

        void DrawMenuGraphics()
        {
            DrawMenuTitle(language.Item(92), 54, menu_blend);
            DrawMenu(134, 64, menu_blend);
            DrawMenuValue(0, MenuGraphics_ResAvailableWidth[MenuGraphics_ResSelected] + "x" + MenuGraphics_ResAvailableHeight[MenuGraphics_ResSelected], 134, 64);
            DrawMenuValue(1, OnOff(MenuGraphics_isFullscreen), 134, 64);
            DrawMenuValue(2, OnOff(MenuGraphics_isFiltered), 134, 64);
        }

        void DrawMenuApplyConfirm()
        {
            // MenuApplyConfirm_Update restores the saved settings after 600 frames.
            int seconds_left = Math.Max(0, (600 - menu_phase_counter + 59) / 60);

            DrawMenuTitle(language.Item(33), 54, menu_blend);
            DrawTextCentered(3, language.Item(97).ToUpper(), 198, 0xffe400ff);
            DrawTextCentered(id_FONT_WHITE, string.Format(language.Item(98), seconds_left), 278, 0xffffffff);
        }

        void DrawMenuControls()
        {
            int i;
            float y;
            bool isSelected;

            DrawMenuTitle(language.Item(93), 30, menu_blend);
            DrawTextRightWithBlackBorder(id_FONT_WHITE, language.Item(99).ToUpper(), 640, 104, MenuControls_Update_isSelectingKeyboard ? 0xffe400ff : 0xa0a0a0ff);
            DrawTextRightWithBlackBorder(id_FONT_WHITE, language.Item(100).ToUpper(), Canv.MaxXSafe, 104, MenuControls_Update_isSelectingKeyboard ? 0xa0a0a0ff : 0xffe400ff);

            // Rows 0 to 10 are acts 1 to 11; the last two rows restore the defaults and save.
            for (i = 0; i < menu_n_item; i++)
            {
                y = 110 + i * 27;
                isSelected = (i == menu_item_selected);
                DrawMenuItem(id_FONT_WHITE, menu_item[i], y, 100, isSelected ? ITEM_EVIDENCED : ITEM_DARKENED);
                if (i >= menu_n_item - 2) continue;
                DrawTextRightWithBlackBorder(id_FONT_WHITE, Cx.Key2String(temp_control_map_keyboard[i + 1]), 640, y + 22, (isSelected && MenuControls_Update_isSelectingKeyboard) ? 0xffe400ff : 0xa0a0a0ff);
                DrawTextRightWithBlackBorder(id_FONT_WHITE, Cx.JoystickButtons2String(temp_control_map_joystick[i + 1], isUsing360Pad), Canv.MaxXSafe, y + 22, (isSelected && !MenuControls_Update_isSelectingKeyboard) ? 0xffe400ff : 0xa0a0a0ff);
            }

            if (MenuControls_Update_isChangingBindingcounter > 0)
            {
                DrawTextCentered(id_FONT_WHITE, language.Item(MenuControls_Update_isSelectingKeyboard ? 101 : 102).ToUpper(), 468, 0xffe400ff);
            }
        }

        void DrawMenuShowGeneric()
        {
            int i;

            DrawMenuTitle(language.Item(4), 54, menu_blend);
            for (i = 0; i < 3; i++)
            {
                DrawTextCentered(id_FONT_WHITE, language.Item(103 + i), 190 + i * 48, 0xffffffff);
            }
        }

        #endregion
    }
}
