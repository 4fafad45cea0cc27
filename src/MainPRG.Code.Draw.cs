/*
 * Renders the game screen, the level intro, completion and failure overlays, the HUD, the logo,
 * the intro and the menu. DrawScreen runs each frame's game drawing. It first calls
 * Update2dCamera, which picks a camera target from the main character and game_phase, eases the
 * stored camera fields toward it and builds the camera matrices. It then draws three sprite
 * batches in order: a screen-fixed background, a world-space pass under DrawScreen_camera_matrix,
 * and a screen-fixed foreground with the HUD and overlays. Most animations are timed in
 * milliseconds from game_phase_start_time or an entity's start_time. Several *_start_time fields
 * are reset to 0 once their effect ends, and that 0 means "idle".
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Nuclex.Input;
using Microsoft.Xna.Framework.Input;
using Steamworks;

namespace AkaneTheKunoichi
{
    public partial class MainPRG : Game
    {
        #region Draw

        /// <summary>
        /// Draws one horizontally scrolling fog band, 960 wide and 360 tall, at height y. Each of
        /// fog_color's four bytes is scaled by the low byte of base_color divided by 255. The only
        /// caller runs only in the background pass, where that low byte is 0xFF, so there a = 1 and
        /// the fog colour passes through unchanged.
        /// </summary>
        void DrawMapBackground_5_DrawFog(float x_base, float y, float speed_scale, uint base_color, uint fog_color, long current_time)
        {
            float x, tile_=960;

            // base
            float a = ((base_color) & 0xff) / 255f;
            // With a at most 1, each scaled channel stays within 0–255, so the casts below fit
            // back into one byte each.
            float rr = ((fog_color >> 24) & 0xff)*a;
            float rg = ((fog_color >> 16) & 0xff) * a;
            float rb = ((fog_color >> 8) & 0xff) * a;
            float ra = ((fog_color >> 0) & 0xff) * a;
            uint fog_rgba = (uint) rr << 24 | (uint) rg << 16 | (uint) rb << 8 | (uint) ra;
            // The start offset moves with both the camera and the clock, so the fog drifts even
            // when the camera is still. Example: x_base = 1000, current_time = 0, speed_scale =
            // 0.15 gives 150 % 960 = 150. That starts x at −150 and draws tiles at −150 and 810,
            // covering the 960-wide screen.
            for (x = -((x_base + current_time * speed_scale * 0.1f) * speed_scale % tile_); x < tile_; x += tile_)
            {
                Cx.DrawSprite(id_map_background + 1, x, y, tile_, 360, fog_rgba);
            }
        }

        /// <summary>
        /// Parallax background for world 5, drawn back to front. There is a far layer at 0.1 of the
        /// camera speed and a fog band at y 360. Then comes a middle layer at 0.2 and a faster fog
        /// band at y 180. A near strip at 0.3 is drawn only when no game is running.
        /// </summary>
        void DrawMapBackground_5(float x_base, float k, uint color, long current_time, bool isDrawingForeground)
        {
            float x, tile_;

            // World 5 draws nothing in the foreground pass.
            if (isDrawingForeground)
                return;

            // Example: x_base = 1000 gives 100 % 288 = 100. Tiles then land at −100, 188, 476 and
            // 764; the next one, at 1052, would be past 960, so the loop stops.
            tile_ = 288; for (x = -((x_base * 0.1f) % tile_); x < 960; x += tile_) { Cx.DrawSprite(id_map_background, x, 0, tile_, 540, color); }
            DrawMapBackground_5_DrawFog(x_base, 360, 0.15f, color, 0xD4BAA8FF, current_time);
            tile_ = 288; for (x = -((x_base * 0.2f) % tile_); x < 960; x += tile_) { Cx.DrawSprite(id_map_background + 2, x, 0, tile_, 540, color); }
            DrawMapBackground_5_DrawFog(x_base, 180, 0.4f, color, 0xD4BAA8FF, current_time);
            // A 96-wide, 160-tall strip at y 412, present only when game_phase is NO_GAME.
            if (game_phase == NO_GAME) { tile_ = 96; for (x = -((x_base * 0.3f) % tile_); x < 960; x += tile_) { Cx.DrawSprite(id_map_background + 3, x, 412, tile_, 160, color); } }
        }


        /// <summary>
        /// Picks a tint and the camera inputs, then hands off to the current world's background
        /// routine. It is called once for the background pass and once for the foreground pass, and
        /// isDrawingForeground tells the world routine which one is running.
        /// </summary>
        void DrawMapBackground(long current_time, bool isDrawingForeground)
        {
            float camera_x_base, camera_y_base;
            uint color = uint.MaxValue;

            if (game_phase == GAME_NINJUTSU) // pan from game background
            {
                int delta_start_scene_ms = (int)(current_time - game_phase_start_time);
                uint c;
                // The blend argument climbs from 0 to 100 over the first 1000 ms. c holds at 48
                // from 1000 to 1500 ms, then (2000 − ms) / 5 runs from 100 back to 0 by 2000 ms.
                if (delta_start_scene_ms < 1000) { c = (uint)blend(255, 48, delta_start_scene_ms / 10); }
                else if (delta_start_scene_ms > 1500) { c = (uint)blend(255, 48, (2000 - delta_start_scene_ms) / 5); }
                else c = 48;
                // Packs c into the three high bytes, with the alpha in the low byte: c in the
                // foreground pass, 0xFF in the background pass. Example: c = 48 in the background
                // pass gives 0x303030FF.
                color = (c << 8) | (c << 16) | (c << 24) | (isDrawingForeground ? c : 0xFF);
            }
            if (game_phase == NO_GAME)
            {
                // Each call advances the menu scroll: by 2 when menu_phase is 9, otherwise by 5. A
                // frame that draws both passes therefore advances it twice.
                DrawMapBackground_x += (menu_phase == 9) ? 2 : 5; camera_x_base = DrawMapBackground_x; camera_y_base = 0;
            }
            else
            {
                // The vertical input is inverted and normalised to the map height: cy = 0 gives 1,
                // and cy equal to HeightPixel() gives 0.
                camera_x_base = Update2dCamera_cx; camera_y_base = 1 - (Update2dCamera_cy / map.HeightPixel());
            }

            // Only worlds 1 to 5 have a background; any other actual_world draws nothing.
            if (actual_world == 1) { DrawMapBackground_1(camera_x_base, camera_y_base, color, current_time, isDrawingForeground); return; }
            if (actual_world == 2) { DrawMapBackground_2(camera_x_base, camera_y_base, color, current_time, isDrawingForeground); return; }
            if (actual_world == 3) { DrawMapBackground_3(camera_x_base, camera_y_base, color, current_time, isDrawingForeground); return; }
            if (actual_world == 4) { DrawMapBackground_4(camera_x_base, camera_y_base, color, current_time, isDrawingForeground); return; }
            if (actual_world == 5) { DrawMapBackground_5(camera_x_base, camera_y_base, color, current_time, isDrawingForeground); return; }
        }

        /// <summary>
        /// Looks for a triggered moving platform that is currently moving vertically, but only in
        /// world 1, stage 2. It returns the first such entity found, scanning in index order. When
        /// it returns false, result is left as passed in.
        /// </summary>
        bool isTriggeredPlatformActivated(ref Entity result)
        {
            int i;
            Entity e;

            if (actual_world == 1)
            {
                if (actual_stage == 2)
                {
                    for (i = 0; i < MAX_ENTITIES; i++)
                    {
                        e = entity[i];
                        if (e.type == ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED && e.vy != 0)
                        {
                            result = e;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Overload for callers that only need the yes/no answer; the found entity is discarded.
        /// </summary>
        bool isTriggeredPlatformActivated()
        {
            Entity e = null;
            return isTriggeredPlatformActivated(ref e);
        }

        /// <summary>
        /// Scratch vector shared with UpdateCutScene. Update2dCamera_CutScene loads the camera
        /// target and scale into it, calls UpdateCutScene, and reads the three components back. So
        /// whatever that call leaves in this field becomes the camera's new target and scale.
        /// </summary>
        Microsoft.Xna.Framework.Vector3 Update2dCamera_CutScene_vector = new Microsoft.Xna.Framework.Vector3();

        void Update2dCamera_CutScene(ref float cx, ref float cy, ref float s, long current_time)
        {
            Update2dCamera_CutScene_vector.X = cx;
            Update2dCamera_CutScene_vector.Y = cy;
            Update2dCamera_CutScene_vector.Z = s;
            UpdateCutScene(true, current_time);
            cx = Update2dCamera_CutScene_vector.X;
            cy = Update2dCamera_CutScene_vector.Y;
            s = Update2dCamera_CutScene_vector.Z;
        }

        /// <summary>
        /// Computes the camera target (cx, cy) and zoom s for this frame and eases the stored
        /// Update2dCamera_* values toward them. It clamps the result to the map and builds
        /// isOnscreen_matrix and DrawScreen_camera_matrix. When isBlendingNeeed is false, the zoom
        /// snaps to its target instead of easing.
        /// </summary>
        void Update2dCamera(long current_time, bool isBlendingNeeed)
        {
            Matrix sTransform, tTransform, f;

            float cx, cy, s;

            Entity c = entity[MAIN_CHARACTER_INDEX];
            Entity platform = null;

            // The default target leads the character by 32 times its horizontal velocity and sits
            // 40 px above it.
            cx = c.x + c.vx * 32;
            cy = c.y - 40;

            s = 1;
            if (game_phase == GAME_LEVEL_INTRO) { // fade / zoom in effect          
                // percent stays 0 for the first 1000 ms, reaches 100 at 5000 ms, and is capped
                // there by Math.Min.
                float percent = Math.Max(((current_time - game_phase_start_time - 1000)) * 100 / 4000f, 0);                
                // Example: at 3000 ms into the intro, percent = (2000 × 100) / 4000 = 50, so the
                // zoom is halfway between 2 and 1.
                s = blend(2, 1, Math.Min(percent, 100));
                cx = c.x + 128;
            }
            else if (game_phase == GAME_NINJUTSU) // swing Akane Pt.1
            {
                // percent is 0 until 1500 ms into the ninjutsu phase and reaches 100 at 2000 ms,
                // because the 500 ms between them is divided by 5.
                float percent = Math.Max(((current_time - game_phase_start_time - 1500) / 5f), 0);
                s = blend(2, 1, Math.Min(percent, 100));
                cx = c.x + (DrawAkaneNinjutsu_isAkaneOnTheLeft ? 32:-32);
            } else if (game_phase == GAME_CUTSCENE) // cutscene
            {
                // During a cutscene, the cutscene logic may overwrite all three values through the
                // shared vector.
                Update2dCamera_CutScene(ref cx, ref cy, ref s, current_time);
            }
            else if ((c.status & ENTITY_STATUS_HIT) != 0) s = 1.3f;
            else if ((c.status & 8192) != 0) s = 1.6f;

            // An active triggered platform overrides the position target in every phase, because
            // this check comes after all the phase-specific choices.
            if (isTriggeredPlatformActivated(ref platform))
            {
                cx = platform.x + 64;
                cy = platform.y - 128;
            }

            // Without blending, the stored zoom already equals the target. The check below then
            // picks the full position weight, so the camera jumps straight to the new position.
            if (!isBlendingNeeed)
            {
                Update2dCamera_s = s;
            }

            // Blend scaling
            float position_blend;
            // While the zoom is still easing, the position moves with weight 5 per call, so
            // panning stays slow during zoom changes. Once the stored zoom equals the target,
            // weight 100 is used, the top of the range the other blend calls in this code use.
            position_blend = (Update2dCamera_s==s ? 100 : 5);
            Update2dCamera_s = blend(Update2dCamera_s, s, 5f);
            Update2dCamera_cx = blend(Update2dCamera_cx, cx, position_blend);
            Update2dCamera_cy = blend(Update2dCamera_cy, cy, position_blend);
            // Keeps the view inside the map. The visible half-width is 480 / zoom and the
            // half-height is 270 / zoom. Example: at zoom 2, cx is limited to [240, WidthPixel() −
            // 240].
            Update2dCamera_cx = Cx.Clamp(Update2dCamera_cx, 480/Update2dCamera_s, map.WidthPixel()-480/Update2dCamera_s);
            Update2dCamera_cy = Cx.Clamp(Update2dCamera_cy, 270 / Update2dCamera_s, map.HeightPixel() - 270/ Update2dCamera_s);

            // The world transform is: translate by minus the camera centre, then scale by the
            // zoom, then translate to the screen point (480, screen_cy). Both translations are
            // multiplied by 1000, so they use the same units.
            Matrix.CreateTranslation(-Update2dCamera_cx * 1000, -Update2dCamera_cy * 1000, 0, out tTransform);            
            Matrix.CreateScale(Update2dCamera_s, Update2dCamera_s, 1, out sTransform);
            Matrix.Multiply(ref tTransform, ref sTransform, out f);

            float screen_cy = 270;
            // Screen shake: the counter drops by one per call, and the vertical offset alternates
            // sign with a shrinking size. Example: from 5 the offsets are −4, +3, −2, +1, 0.
            if (Update2dCamera_shake_counter > 0)
            {
                Update2dCamera_shake_counter--;
                screen_cy += Update2dCamera_shake_counter * ((Update2dCamera_shake_counter % 2 == 0) ? -1 : 1);
            }
            Matrix.CreateTranslation(480 * 1000, screen_cy * 1000, 0, out tTransform);
            // isOnscreen_matrix maps world to screen coordinates. DrawScreen_camera_matrix also
            // folds in Cx.spriteBatch_matrix, and DrawScreen uses it for the world pass.
            Matrix.Multiply(ref f, ref tTransform, out isOnscreen_matrix);

            Matrix.Multiply(ref isOnscreen_matrix, ref Cx.spriteBatch_matrix, out DrawScreen_camera_matrix);

        }

        /// <summary>
        /// Glyph widths in id_num_font. Indices 0–9 are the digits, and index 10 is the glyph
        /// DrawHUD draws between minutes and seconds. The glyphs sit side by side in the sheet, so
        /// each glyph's source x is the sum of the widths before it.
        /// </summary>
        int[] DrawHUD_time_font_coord = { 14, 14, 14, 15, 15, 13, 8, 14, 13, 12, 14 };
        /// <summary>
        /// Draws one glyph at (x, y) and returns the x where the next glyph should go. Example: num
        /// = 3 gives sx = 14 + 14 + 14 = 42 and tx = 15; it draws 14 px from source x 42 and
        /// returns x + 15. Any num outside 0–10 draws nothing and returns x unchanged.
        /// </summary>
        int DrawHUD_DrawTimeNum(int num, int x, int y, uint color)
        {
            if (num < 0 || num >= DrawHUD_time_font_coord.Length) return x;
            int i;
            int sx, tx=DrawHUD_time_font_coord[num];

            sx = 0;
            for (i = 0; i < num; i++) sx += DrawHUD_time_font_coord[i];            
            Cx.DrawSpriteCropped(id_num_font, x, y, tx-1, 30, sx, 0, tx - 1, 30, color, 0);
            return x+tx;
        }

        /// <summary>
        /// Remaining whole seconds of the level, never below 0. Example: level_max_time_sec = 120
        /// with 30 500 ms elapsed gives 30 s used (integer division), so 90 is returned.
        /// </summary>
        int LevelTimeLeft(long current_time)
        {
            return Math.Max(0, (int)(level_max_time_sec - (current_time - level_start_time) / 1000));
        }

        /// <summary>
        /// Draws the life hearts, the hourglass with the remaining time, the kimono pieces, the
        /// ninjutsu selector and count, and the boss bar. Every colour is ANDed with final_alpha,
        /// so the whole HUD shares one fade.
        /// </summary>
        void DrawHUD(long current_time)
        {
            float x, y, tx;
            int i, j, time_left;
            uint final_alpha;

            Entity character = entity[MAIN_CHARACTER_INDEX];
            Entity boss;

            if (game_phase == GAME_LEVEL_COMPLETED)
            {
                // The HUD is hidden at once after world 5, stage 3. After any other stage it fades
                // from 255 to 0 over 2550 ms.
                if (actual_stage == 3 && actual_world == 5) final_alpha = 0;
                else final_alpha = (uint)Math.Max(0, 255 - (current_time - game_phase_start_time) / 10);
            }
            else
            {
                // While no level-completed fade is running, the HUD fades as the curtain closes:
                // DrawCurtain_value 0 gives 255, and 1 gives 0.
                final_alpha = (uint)((1f-DrawCurtain_value)*255);
            }

            // Builds a mask that keeps each colour's RGB bytes and ANDs its alpha byte with
            // final_alpha. Example: 0xffffffff & mask leaves an alpha of exactly final_alpha.
            final_alpha = 0xffffff00 | final_alpha;

            x = 112;
            y = 70;

            // Draw player life
            for (i = 0; i < character.max_hp; i++)
            {                
                tx = 32;
                // Only the last filled heart pulses, and only during the first 720 ms of each 3600
                // ms cycle.
                if (i == character.hp - 1)
                {
                    j = (int)(current_time % (10 * 360));
                    if (j < 2 * 360)
                    {
                        tx += Math.Abs(Cx.Sin(j / 2)) / 10;
                    }
                }

                // Hearts at index hp and above are drawn with 0x00ffffff instead of 0xffffffff.
                Cx.DrawSpriteCropped(id_heart, x + i * 32, y, tx, tx, 0, 0, 32, 32, ((i< character.hp) ? 0xffffffff:0x00ffffff) & final_alpha,0, 0, ref DrawHUD_center);
            }

            // Hour glass / Time left
            x = 432;
            tx = 32;
            // After a time pulse is triggered, the hourglass starts at 128 px and shrinks 1 px
            // every 20 ms. It reaches 32 px after 1920 ms, and then the start time is cleared back
            // to idle.
            if (DrawHUD_time_pulse_start_time != 0)
            {
                tx = 128 - (int)((current_time - DrawHUD_time_pulse_start_time)/20);
                if (tx < 32) DrawHUD_time_pulse_start_time = 0;
            }
            // Cycles through three 32 px frames of the hourglass sheet, one frame per 100 ms.
            Cx.DrawSpriteCropped(id_hourglass, x, y, tx, tx, (int)(current_time / 100 % 3) * 32, 0, 32, 32, final_alpha, 0, 0, ref DrawHUD_center);
            time_left = LevelTimeLeft(current_time);
            // Once time is up, the zero time blinks: it is drawn only in even 500 ms slots.
            if (time_left != 0 || ((current_time / 500) % 2 == 0))
            {
                x += 36;
                y -= 16;
                // Draws the time as minutes, separator glyph, tens of seconds and units of
                // seconds. Example: 125 s draws 2, separator, 0, 5. Ten minutes or more falls
                // outside the glyph table, so the minutes glyph is not drawn.
                x = DrawHUD_DrawTimeNum(time_left / 60, (int)x, (int)y, final_alpha);
                x = DrawHUD_DrawTimeNum(10, (int)x, (int)y, final_alpha);
                x = DrawHUD_DrawTimeNum((time_left % 60) / 10, (int)x, (int)y, final_alpha);
                x = DrawHUD_DrawTimeNum(time_left % 10, (int)x, (int)y, final_alpha);
            }

            // kimono pieces taken
            x = 888 - 48 * isKimonoPieceTaken.Length;
            // The pieces are right-aligned so that the row ends at x 888. Example: five pieces
            // start at x = 888 − 240 = 648.
            y = 43;
            for (i = 0; i < isKimonoPieceTaken.Length; i++)
            {
                tx = 1;
                if (DrawHUD_kimono_taken_start_time[i] != 0)
                {
                    j = (int)(current_time - DrawHUD_kimono_taken_start_time[i]);
                    if (j > 3000)
                    {
                        DrawHUD_kimono_taken_start_time[i] = 0;
                    }
                    else
                    {
                        // A newly taken piece starts at four times its size and shrinks by one
                        // size per second until it is cleared at 3000 ms.
                        tx = 4 - (float)j / 1000;
                    }
                }

                // A taken piece uses source column 48 and a missing one column 0. The draw size is
                // tx × 48, so a new piece shrinks from 192 px to 48 px.
                Cx.DrawSpriteCropped(id_kimono_piece, x, y, tx * 48, tx * 48, isKimonoPieceTaken[i] ? 48 : 0, 0, 48, 48, final_alpha, 0, 0, ref DrawHUD_kimono_piece_center);
                x += 48;
            }

            // Ninjutsu
            x = 112.0f;
            y = 470;
            x += 31;
            for (i = 0; i < 3; i++)
            {
                // Three ninjutsu icons spaced 28 px apart. The selected one reads from 96 px
                // further right in the sheet.
                Cx.DrawSpriteCropped(id_smart_bomb, x, y, 32, 32, 64 + i * 32 + ((i == ninjutsu_selected) ? 96 : 0), 0, 32, 32, final_alpha, 0, 0, ref DrawHUD_center);
                x += 28;
            }

            x = 144;
            y -= 48;
            // The ninjutsu count is drawn as a single glyph. Values outside 0–10 draw nothing, and
            // x stays where it was.
            x = DrawHUD_DrawTimeNum(ninjutsu_num, (int)x, (int)y, final_alpha);
            tx = 32;
            if (DrawHUD_ninjitsu_start_time != 0)
            {
                // Same pulse as the hourglass, but twice as fast: from 128 px down to 32 px in 960
                // ms.
                tx = 128 - (int)((current_time - DrawHUD_ninjitsu_start_time)/10);
                if (tx < 32) DrawHUD_ninjitsu_start_time = 0;
            }
            Cx.DrawSpriteCropped(id_smart_bomb, x+20,y+16, tx, tx, 0, 0, 32, 32, final_alpha, 0, 0, ref DrawHUD_center);


            // The boss lookup's result is kept in the float tx. A negative value means there is no
            // boss, and then no bar is drawn.
            tx = GetUniqueEntityId(ENTITY_TYPE_BOSS);
            if (tx >= 0)
            {
                boss = entity[(int)tx];
                // In world 1, status bit 64 hides the boss bar. In later worlds the bar is always
                // shown.
                if ((boss.status & 64)==0 || actual_world > 1)
                {
                    x = 480;
                    y = 474;
                    tx = 320;
                    DrawTextWithBlackBorder(0, "Boss", x, y - 5, 0xffe404ff & final_alpha, 0);
                    x += 40;
                    // Three layers: a 324 × 12 frame, a 320 × 8 background, and a fill scaled by
                    // hp / max_hp. Example: hp 5 of max_hp 10 gives a 160 px fill.
                    Cx.DrawSpriteCropped(id_info_bar, x, y, tx + 4, 12, 0, 0, 32, 32, 0x000000ff & final_alpha);
                    x += 2;
                    y += 2;
                    Cx.DrawSpriteCropped(id_info_bar, x, y, tx, 8, 0, 0, 32, 32, 0xd04050ff & final_alpha);
                    Cx.DrawSpriteCropped(id_info_bar, x, y, tx * boss.hp / boss.max_hp, 8, 0, 0, 32, 32, 0x343493ff & final_alpha);
                }
            }

        }

        /// <summary>
        /// Draws every thrown kunai entity. The sprite size comes from the entity's collision box,
        /// and the sprite pivots at the bottom centre of that box.
        /// </summary>
        void DrawAkaneKunai(long current_time) {
            int i;
            Entity e;

            for (i = 0; i<MAX_ENTITIES; i++)
            {
                e = entity[i];
                if (e.type == ENTITY_TYPE_AKANE_KUNAI)
                {
                    int elapsed_from_last_status, w, h;
                    uint color;
                    float aspect_ang;
                    elapsed_from_last_status = (int)(current_time - e.start_time);
                    // The alpha comes from the time since start_time, passed through blend with a
                    // negated weight. The result is clamped to 0–255 before it fills the low byte.
                    color = 0xffffff00 | (uint)Math.Min(255, Math.Max(0, blend(255, 0, -elapsed_from_last_status / 2f)));
                    w = e.cbox_x2 - e.cbox_x1;
                    h = e.cbox_y2 - e.cbox_y1;
                    DrawEnemyShotsAndParticles_center.X = w / 2f;
                    DrawEnemyShotsAndParticles_center.Y = h;
                    // Falling kunai (status 1024) tilt by sign(vx) × max(0, vy / 5) instead of
                    // following the velocity angle.
                    aspect_ang = (e.status != 1024) ? Cx.ToRadians(Cx.aTan(e.vx, e.vy)) + (e.isLeftFacing ? (float)Math.PI : 0) : Math.Sign(e.vx) * Math.Max(0, e.vy / 5);
                    // The flip flag is 0 for left-facing kunai and 1 otherwise, and the rotation
                    // already adds π for left-facing flight.
                    Cx.DrawSpriteCropped(e.bob_id, e.x, e.y, w, h, 0, 0, w, h, color, aspect_ang, e.isLeftFacing ? 0 : 1, ref DrawEnemyShotsAndParticles_center);
                }
            }

        }

        /// <summary>
        /// During the ninjutsu phase, draws nine trailing copies of the portrait sliding in from
        /// off-screen. The loop draws the faintest copy (i = 8, delayed 320 ms) first and the
        /// full-alpha lead copy (i = 0) last, so the lead copy is on top. Each copy finishes its
        /// slide 300 ms after it starts. All copies fade out together between 500 and 1500 ms.
        /// </summary>
        void DrawAkaneNinjutsu(long current_time)
        {
            if (game_phase != GAME_NINJUTSU) return;
            {
                int delta_start_scene_ms, i;
                float c, ss, x, y, alpha;

                delta_start_scene_ms = (int)(current_time - game_phase_start_time);

                ss = 450;
                for (i = 8; i >= 0; i--)
                {
                    c = Cx.Clamp((delta_start_scene_ms - i * 40) / 3f, 0f, 100f);
                    // Example: with Akane on the left, x runs from 480 + 930 = 1410 toward 480 +
                    // 240 = 720. On the right, it runs from −450 toward 240.
                    x = blend(480 + (480 + ss) * (DrawAkaneNinjutsu_isAkaneOnTheLeft ? 1 : -1), 480 + (480 / (DrawAkaneNinjutsu_isAkaneOnTheLeft ? 2 : -2)), c);
                    y = blend(135, 270, c) - Cx.Sin((int)(c * 1.8f));
                    alpha = blend(255, 0, Cx.Clamp((delta_start_scene_ms-500) / 10f, 0, 100));
                    Cx.DrawSpriteCropped(id_intro_akane, x, y, ss, ss * 1.2f, 0, 0, 900, 1080, 0xffffff00 | (uint)(((8 - i) / 8f) * alpha), 0, DrawAkaneNinjutsu_isAkaneOnTheLeft ? 0 : 1, ref DrawIntro_akane_center);
                }
            }
        }

        /// <summary>
        /// Covers the whole 960 × 540 screen with the info-bar sprite, using alpha k × 255 after k
        /// is clamped to 0–1. Example: k = 0.5 gives alpha 127. At k = 0 nothing is drawn.
        /// </summary>
        void DrawWhiteFade(float k)
        {
            uint alpha;

            k = Cx.Clamp(k, 0, 1);
            
            if (k == 0) return;
            alpha = 0xffffff00 | (uint)(k * 255);
            Cx.DrawSpriteCropped(id_info_bar, 0, 0, 960, 540, 0, 0, 32, 32, alpha);
        }

        /// <summary>
        /// Draws the completion picture one 1 px row at a time, 384 rows in all. Each row is
        /// shifted sideways by a cosine wave whose amplitude starts at 180 px and settles to 0 at
        /// 9000 ms. The picture's alpha reaches 255 at 5100 ms.
        /// </summary>
        void DrawLevelCompleted(long current_time)
        {
            float x, y;
            int size_x = 832, size_y = 384;
            int i;

            if (game_phase != GAME_LEVEL_COMPLETED) return;
            int k = (int)(current_time - game_phase_start_time);
            for (y = 0; y < size_y; y++)
            {
                x = ((float)Math.Cos(y / 10f + k / 200f)) * ((float)Math.Max(0, 9000 - k) / 50);
                i = id_level_completed;
                if (actual_world == 5 && actual_stage == 3)
                {
                    // The last stage of world 5 shows one of two ending images, chosen by whether
                    // every kimono piece was taken.
                    i = wasAllKimonoPiecesTaken() ? id_game_completed_good : id_game_completed_bad;
                }
                Cx.DrawSpriteCropped(i, (float)(64 + x), (float)(64 + y), size_x, 1, 0, (int)y, size_x, 1, 0xffffff00 | (uint)Math.Min(255, k / 20));
            }

            // The white fade starts 13 960 ms into the phase and is full at 16 000 ms.
            k -= 12000 + 1960;
            if (k < 0) return;
            DrawWhiteFade(k / 2040f);       
        }

        /// <summary>
        /// After a failure, the white fade starts at 2000 ms and is full at 4000 ms.
        /// </summary>
        void DrawLevelFailed(long current_time)
        {
            float t;   

            if (game_phase != GAME_LEVEL_FAILED) return;
            t = current_time-game_phase_start_time;
            t -= (4000)/2;
            if (t<0) return;
            DrawWhiteFade(t / 2000);
        }

        /// <summary>
        /// Level intro banners. They are drawn after the white fade, so they sit over it. The
        /// screen stays fully white until 2000 ms and clears by 2510 ms. d climbs 1 per 5 ms to 150
        /// by 750 ms, holds, then falls from 3250 ms and reaches 0 at 4000 ms.
        /// </summary>
        void DrawLevelIntro(long current_time)
        {            
            float k, x, y, d;
            const int MAX_T = 4000;
            if (game_phase != GAME_LEVEL_INTRO) return;
            k = (int)(current_time - game_phase_start_time);

            DrawWhiteFade(1 -Cx.Clamp((k-2000) / 510, 0, 1));

            if (k < MAX_T / 2)
            {
                d = Cx.Clamp(k / 5, 0, 150);
            }
            else
            {
                d = Cx.Clamp((MAX_T - k) / 5, 0, 150);
            }

            x = 720;
            // The vertical banner moves only while d is between 50 and 150, which is from 250 to
            // 750 ms on the way in.
            y = blend(-960, -420, Cx.Clamp(d - 50, 0, 100));

            Cx.DrawSpriteCropped(id_level_intro_backdrop, x, y, 960, 224, 0, 0, 960, 224, 0x1D6DCF, -(float)Math.PI / 2, 0, ref DrawLevelIntro_backdrop_center);
            // The label is language item 9 in upper case, followed by world and stage, for example
            // "1-2".
            DrawTextWithBlackBorder(3, language.Item(9).ToUpper()+" "+actual_world+"-"+actual_stage, x - 90, y + 420 + 54, 0xffffffff, 0);

            // The horizontal banner uses d from 0 to 100, so it slides in during the first 500 ms.
            x = blend(960, 100, Cx.Clamp(d, 0, 100));
            y = 230;
            Cx.DrawSpriteCropped(id_level_intro_backdrop, 960 + x, y, 960, 224, 0, 0, 960, 224, 0x1D6DCF, 0, 0, ref DrawLevelIntro_backdrop_center);
            // The world images have consecutive ids, so world n uses id_level_intro_world + n − 1.
            Cx.DrawSpriteCropped(id_level_intro_world + (actual_world - 1), 764 + x, y, 512, 224, 0, 0, 512, 224, 0xffffffff, 0, 0, ref DrawLevelIntro_world_center);
        }

        /// <summary>
        /// Once the main character has had status 8192 for 2 s, the sprite draw factor is darkened
        /// linearly over the next second. Example: t = 2500 ms gives f = 0.5.
        /// </summary>
        void DrawScreen_SetLightFactor(long current_time)
        {
            float f, t;
            Entity character = entity[MAIN_CHARACTER_INDEX];
            t = current_time - character.start_time;
            if (character.status == 8192 && t > 2000)
            {
                f =  Math.Max(0,1 - (t - 2000) / 1000);
                Cx.SetSpriteDrawFactor(f, f, f, 1);
            }
        }

        /// <summary>
        /// Draws object entities. In world 1 each object is one 240 × 160 image anchored to the
        /// bottom of its tile. Other worlds play a 4-frame, 96 × 96 animation at 100 ms per frame.
        /// </summary>
        void DrawObjects(long current_time) {
            int i, k;
            Entity c;

            for (i = 0; i < MAX_ENTITIES; i++)
            {
                c = entity[i];
                if ((c.type & ENTITY_TYPE_OBJECT) != 0)                {

                    if (actual_world == 1)
                    {
                        Cx.DrawSpriteCropped(c.bob_id, c.x - 120 + (map.tile_size / 2), c.y - 160 + map.tile_size, 240, 160, 0, 0, 240, 160, 0xffffffff);
                    }
                    else
                    {
                        k = (int)((current_time - c.start_time) / 100) % 4;
                        Cx.DrawSpriteCropped(c.bob_id, c.x - map.tile_size, c.y - (map.tile_size), 96, 96, k * 96, 0, 96, 96, 0xffffffff);
                    }
                }
            }
        }

        /// <summary>
        /// Called twice per frame: once before the characters (still water and toxic water,
        /// subtypes below 4) and once after them (waterfalls, subtype 4 and up). The scroll comes
        /// from status_counter × 4, and every strip is drawn with alpha 0xb0.
        /// </summary>
        void DrawWater(long current_time, bool isDrawingBehindCharacters)
        {
            int i, k, y, x, delta;
            Entity c;

            for (i = 0; i < MAX_ENTITIES; i++)
            {
                c = entity[i];
                if ((c.type & ENTITY_TYPE_WATER) != 0)
                {
                    float xr, yr;

                    xr = c.x - map.tile_size / 2f;
                    yr = c.y - map.tile_size / 2f + 2;

                    delta = (c.status_counter * 4);
                    k = 32;

                    // water/toxic
                    if (c.subtype < 4)
                    {
                        if (isDrawingBehindCharacters)
                        {
                            // The source x wraps over six 32 px columns by the entity's x, so
                            // neighbouring tiles differ. The source y scrolls backwards through a
                            // 128 px strip. Example: delta = 40 and c.y = 0 give y = 87.
                            x = ((int)c.x) % (6*32);
                            y = (127 - (delta % (32 * 4)) + (int)c.y) % (32 * 4);

                            if (c.subtype == 0)
                            {
                                // Subtype 0 with max_hp above 0 uses a 48 px tall slice instead of
                                // 32.
                                if (c.max_hp > 0) k = 48;
                            }

                            Cx.DrawSpriteCropped(c.bob_id, xr, yr, 32, k, x, y, 32, k, 0xffffffb0);
                        }
                    }

                    // waterfall
                    if (c.subtype >= 4)
                    {
                        if (!isDrawingBehindCharacters)
                        {
                            y = 0;
                            if (c.subtype < 6)
                            {
                                // Subtypes 4 and 5 scroll one way through the 192 px strip, and
                                // subtypes 6 and up scroll the other way.
                                x = (int)(delta + c.x) % (6 * 32);                               
                            }
                            else
                            {
                                x = ((6 * 32)-1 -(delta%(32*6)) + (int)c.x) % (6 * 32);
                            }
                            Cx.DrawSpriteCropped(c.bob_id, xr, yr, 32, k, x, y, 32, k, 0xffffffb0);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Draws lava tiles, scrolling at half of status_counter. Subtype 1 is a three-tile-tall
        /// fall taken from row 0 and drawn two tiles higher. Every other subtype is a single 32 px
        /// surface row taken from y 96.
        /// </summary>
        void DrawLava(long current_time)
        {
            int i, k, y, x, delta;
            Entity c;

            for (i = 0; i < MAX_ENTITIES; i++)
            {
                c = entity[i];
                if ((c.type & ENTITY_TYPE_LAVA) != 0)
                {
                    float xr, yr;

                    xr = c.x - (map.tile_size / 2f);
                    yr = c.y - (map.tile_size / 2f);

                    delta = (c.status_counter / 2);
                    if (c.subtype == 1)
                    {
                        y = 0; k = 32 * 3;
                        yr -= map.tile_size * 2;
                    }
                    else
                    {
                        y = 32 * 3; k = 32;
                    }
                    x = ((int)(delta + xr)) % (3 * 32);
                    Cx.DrawSpriteCropped(c.bob_id, xr, yr, 32, k, x, y, 32, k, 0xffffffff);
                }
            }
        }

        /// <summary>
        /// Moves DrawCurtain_value 0.02 per call toward DrawCurtain_target, so a full open or close
        /// takes 50 calls. It then draws top and bottom bars up to 50 px tall. DrawHUD reads the
        /// same value for its fade.
        /// </summary>
        void DrawCurtain()
        {
            // manage opening
            if (DrawCurtain_value < DrawCurtain_target)
                DrawCurtain_value += 0.02f;
            if (DrawCurtain_value > DrawCurtain_target)
                DrawCurtain_value -= 0.02f;
            DrawCurtain_value = Cx.Clamp(DrawCurtain_value, 0, 1);

            // draw
            if (DrawCurtain_value == 0) return;
            float heigth = (DrawCurtain_value * 50);
            Cx.DrawSpriteCropped(id_info_bar, 0, 0, 960, heigth, 0, 0, 32, 32, 0xff);
            Cx.DrawSpriteCropped(id_info_bar, 0, 540-heigth, 960, heigth, 0, 0, 32, 32, 0xff);
        }
        

        void DrawScreen(long current_time, Microsoft.Xna.Framework.GameTime gameTime)
        {
            // The camera is updated first, because the world pass below uses the matrices it
            // builds.
            Update2dCamera(current_time, true);            

            /* Sprite under everythingle (ex. map background fixed on display)*/
            Cx.SpriteDrawBegin(ref Cx.spriteBatch_matrix);
            // Each batch is drawn over the previous one, so the call order below is the stacking
            // order on screen.
            DrawMapBackground(current_time, false);
            Cx.SpriteDrawEnd();

            /* Within the metres, which must be defined in the tile engine */
            Cx.SpriteDrawBegin(ref DrawScreen_camera_matrix);
            // The light factor is applied before the map and entities of the world pass are drawn.
            DrawScreen_SetLightFactor(current_time);

            map.Draw(0,0, current_time); // map blocks and collisions            
            // Water behind the characters here; waterfalls are drawn after them, near the end of
            // this batch.
            DrawWater(current_time, true);
            DrawObjects(current_time);
            DrawMovingPlatforms(current_time);
            DrawEnemies(current_time);
            DrawAkaneKunai(current_time);
            DrawAkaneMantle(current_time);
            DrawAkane(current_time);
            DrawBonuses(current_time);

            DrawLava(current_time);
            DrawWater(current_time, false);
            
            DrawEnemyShotsAndParticles(current_time);
            Cx.SpriteDrawEnd();

            /* Some sprite for fixed foreground, with the meters defined in the tile engine */
            Cx.SpriteDrawBegin(ref Cx.spriteBatch_matrix);
            DrawMapBackground(current_time, true);
            DrawHUD(current_time);
            DrawAkaneNinjutsu(current_time);
            DrawLevelIntro(current_time);
            DrawLevelCompleted(current_time);
            DrawLevelFailed(current_time);
            // A flash request lasts a single frame, because it is cleared right after it is drawn.
            if(flash_request>0)
            {
                DrawWhiteFade(flash_request);
                flash_request = 0;
            }
            DrawCurtain();
            Cx.SpriteDrawEnd();

            CalculateFPS();
        }

        /// <summary>
        /// Overlays translucent bands: top and bottom bands of height Canv.MinYSafe, and 96 px
        /// columns at both sides between them. The bottom band always starts at y 486.
        /// </summary>
        void DrawSafeScreenArea() {
            int i,tile=96,x, y;
            i = Canv.MinYSafe;


            x=0;
            y=0;            
            Cx.DrawFlatSquare(x, y, 960, i, 0xFFFFFF50);
            y = 486;
            Cx.DrawFlatSquare(x, y, 960, i, 0xFFFFFF50);
            x = 0;
            y = i;
            Cx.DrawFlatSquare(x, y, tile, (540 - 2 * i), 0xFFFFFF50);
            x = 960 - 96;
            Cx.DrawFlatSquare(x, y, tile, (540 - 2 * i), 0xFFFFFF50);
        }

        void DrawTitle(float k)
        {
            // k becomes a percent that reaches 100 when the menu blend is half of MAX_MENU_BLEND.
            // The title then shrinks to 70 % and moves from centred to right-aligned at x 864,
            // while bobbing ±8 px.
            k = Math.Min(k*2 / MAX_MENU_BLEND, 1) * 100;
            float x, y, w, h, t;
            w = 400;
            h = 265;
            y = 118 + ((float)Math.Cos(MathHelper.ToRadians((Cx.CurrentTime() / 10) % 360)) * 8);
            t = blend(w, w * 0.7f, k);
            h = blend(h, h * 0.7f, k);
            x = blend((480 - t / 2), 864 - t, k);
            Cx.DrawSprite(id_title, x, y, t, h, 0xffffff00|(uint)(k*2.55f));
        }

        void DrawLogoIntro(long current_time)
        {
            // menu_phase_counter is turned into milliseconds at 60 counts per second.
            int t = (int)(menu_phase_counter * 1000f / 60);
            int fade_in = 17 * 60;
            int fade_out_start = 6380;
            uint color;

            Cx.DrawFlatSquare(0, 0, 960, 540, 0xFFFFFFFF);
            float zoom,sx,sy;
            if (t < fade_in)
            {
                // The fade-in alpha t / 4 reaches 255 at 1020 ms, while the zoom grows from 0.75
                // to 1. Example: t = 600 gives alpha 150 and zoom about 0.897.
                color = (uint)(t / 4);
                zoom = 0.75f + (0.25f * ((float)t / (float)fade_in));
            } else if (t > fade_out_start)
            {
                // From 6380 ms the alpha falls back from 255 to 0, which it reaches at 7400 ms,
                // while the logo keeps zooming.
                color = (uint)Math.Max(0, (fade_out_start + fade_in - t) / 4);
                zoom = 1+((float)(t-fade_out_start) / 3000);
            }
            else
            {
                color = 255;
                zoom = 1;
            }

            sx = 256 * zoom;
            sy = 350 * zoom;
            Cx.DrawSprite(id_mitavan_logo, 480 - sx / 2, 270 - sy / 2, sx, sy, 0xffffff00 | color);
        }

        /// <summary>
        /// Intro sequence: three background layers (A, B, C) with a silhouette trail between each
        /// pair. Then Akane slides in at 13 s, the title fades in over 2.5 s, and a line of info
        /// text rises at 15.5 s.
        /// </summary>
        void DrawIntro(long current_time)
        {
            float x, y;
            float t = (int)(menu_phase_counter * 1000f / 60);
            // first step
            float bk_zoom;
            // bk_zoom starts at 1.2 and falls to 1 by 14 000 ms. Layer B is drawn at that scale,
            // and layer C at its square.
            bk_zoom = 1 + (Math.Max(0, 14000 - t) / 14000) / 5;

            // x is passed as the second coordinate of the layer draws and y as their size. Over
            // the first 14 s the layers therefore move by up to 420 px, from 0 to −420, in that
            // slot.
            x = -(Math.Min(14000, t) / 14000) * 420;
            y = 960;
            Cx.DrawSpriteCropped(id_intro_bk_A, 480, x, y, y, 0, 0, 960, 960, 0xffffffff, 0, 0, ref DrawIntro_bk_center);

            // Silhouette passes run at 3–4 s, 7–8 s and 10–11 s, each scaled
            // to its layer.
            if (t > 3000 && t < 4000)
            {
                for (int k = 8; k >= 0; k--)
                {
                    float c = (t - 3000 - k * 30) / 10;
                    float xx = blend(-(y/8), 960 + (y/8), c);
                    float yy = blend(270, 270/2, c) - Cx.Sin((int)(c * 1.8f));
                    Cx.DrawSpriteCropped(id_intro_akane, xx, yy, y/8, y/8, 0, 0, 900, 1080, 0x479D7C00+((uint)((8 - k) / 8.0f * 255)), 0, 0, ref DrawIntro_akane_center);
                }
            }            

            
            y = y * bk_zoom;
            Cx.DrawSpriteCropped(id_intro_bk_B, 480, x, y, y, 0, 0, 960, 960, 0xffffffff, 0, 0, ref DrawIntro_bk_center);

            if (t > 7000 && t < 8000)
            {
                for (int k = 8; k >= 0; k--)
                {
                    float c = (t - 7000 - k * 40) / 10;
                    float xx = blend(0.25f * y + 960, -(0.25f * y), c);
                    float yy = blend(270, 270 / 2+270, c) - Cx.Sin((int)(c * 1.8f));
                    Cx.DrawSpriteCropped(id_intro_akane, xx, yy, y / 4, y / 4, 0, 0, 900, 1080, 0x266F5200 + ((uint)((8 - k) / 8.0f * 255)), 0, 0, ref DrawIntro_akane_center);
                }
            }
            y = y * bk_zoom;
            Cx.DrawSpriteCropped(id_intro_bk_C, 480, x, y, y, 0, 0, 960, 960, 0xffffffff, 0, 0, ref DrawIntro_bk_center);

            if (t > 10000 && t < 11000)
            {
                for (int k = 8; k >= 0; k--)
                {
                    float c = (t - 10000 - k * 50) / 10;
                    float xx = blend(-(y / 2) , 960 + (y / 2), c);
                    float yy = blend(270, 270 / 2 + 270, c) - Cx.Sin((int)(c * 1.8f));
                    Cx.DrawSpriteCropped(id_intro_akane, xx, yy, y / 2, y / 2, 0, 0, 900, 1080, 0x04100A00 + ((uint)((8 - k) / 8.0f * 255)), 0, 0, ref DrawIntro_akane_center);
                }
            }

            if(t>13000)
            {
                float c = Math.Min(100, (t - 13000) / 10);
                float xx = blend(1410, 320, c);
                float yy = blend(0, 270, c);
                bk_zoom = 1;
                Cx.DrawSpriteCropped(id_intro_akane, xx, yy, 450 * bk_zoom, 540 * bk_zoom, 0, 0, 900, 1080, 0xffffffff, 0, 0, ref DrawIntro_akane_center);
            }

            // The opening white fades out over the first 1020 ms.
            DrawWhiteFade(1-t/1020);

            t -= 13000;
            if (t < 0) return;
            bk_zoom = Math.Min(1, t / 2500);
            // The title width grows from 1.6 × 258 to 1.8 × 258 px during 2.5 s. Its height is the
            // width / 1.82, and its right edge stays at 912.
            y = (bk_zoom / 5 + 1.6f) * 258;
            Cx.DrawSprite(id_title, 912 - y, 27, y, y / 1.82f, 0xffffff00 | (uint)(bk_zoom * 255));            

            t -= 2500;
            if (t < 0) return;
            // The text position value rises to 800 during the first 900 ms, then rests at 825 plus
            // a quarter of Cx.Cos.
            bk_zoom = t < 900 ? Math.Min(t, 800) : 825 + (Cx.Cos((int)((t - 900) / 10 % 360)) / 4);
            // Shows language item 24 when is_cheat_active is set, otherwise item 25.
            DrawInfoText(language.Item(is_cheat_active?24:25), 416, (int)bk_zoom, false);
        }

        /// <summary>
        /// Draws every menu item, y_offset apart, with blend turned into a percent of
        /// MAX_MENU_BLEND.
        /// </summary>
        void DrawMenu(float y_base, float y_offset, float blend) {

            int i;
            for (i = 0; i < menu_n_item; i++)
            {
                // Unselected items are darkened and the selected item evidenced; blend is passed
                // as a percent of MAX_MENU_BLEND.
                DrawMenuItem(3, menu_item[i], y_base + (i * y_offset), (int)(blend * 100 / MAX_MENU_BLEND), ITEM_LEFT_ALIGNED | (i == menu_item_selected ? 0 : ITEM_DARKENED) | (i == menu_item_selected ? ITEM_EVIDENCED : 0));
            }
        }

        void DrawMenuMain(long current_time)
        {

            // The menu is drawn in the current batch. That batch is then ended and a new one
            // started with the parameterless SpriteDrawBegin, so the title is drawn in a batch of
            // its own.
            DrawMenu(70, 64, menu_blend);
            Cx.SpriteDrawEnd();
            Cx.SpriteDrawBegin();
            DrawTitle(menu_blend);

        }

        void DrawMenuTitle(string text, float y, float blend)
        {
            // The title text is always drawn at blend 100 with ITEM_EVIDENCED, whatever blend the
            // caller passes.
            DrawMenuItem(3, text, y, 100, ITEM_EVIDENCED);
        }

        #endregion
    }
}
