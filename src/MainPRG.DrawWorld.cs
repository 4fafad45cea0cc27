////////////////////////////////////////////////////////////////////////////////
// using statements ////////////////////////////////////////////////////////////
using System;
using System.IO.IsolatedStorage;
using Nuclex.Input;
using Nuclex.Input.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


////////////////////////////////////////////////////////////////////////////////
////////////////////////////////// N A M E S P A C E ///////////////////////////
namespace AkaneTheKunoichi
    
{
////////////////////////////////////////////////////////////////////////////////
////////////////////////////////// C L A S S ///////////////////////////////////
    
    
    public partial class MainPRG : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Draws one frame's worth of game visuals and keeps small per-frame display state:
        /// screen-edge bars, an averaged frame rate, timed overlay text, the heroine and her
        /// trailing mantle, enemies, bosses, pickups, moving platforms, shots and particles, and
        /// the parallax backgrounds of each world. Most characters come from sprite sheets laid out
        /// as grids, so each draw routine first picks a frame index from the entity's status bits,
        /// timers or travelled distance, then turns that index into a crop rectangle for
        /// Cx.DrawSpriteCropped. All routines read the shared entity array, where slot 0 is the
        /// heroine and slots 1 to 16 are the mantle segments. Colours are packed as 0xRRGGBBAA,
        /// which is the layout DrawMapBackground_4_DrawFog unpacks. Inside each routine, the order
        /// of the draw calls sets which image lies on top.
        /// </summary>
        private void DrawFullscreenMask()
        {
            // Read as 0xRRGGBBAA, this is opaque black, used to fill the letterbox or pillarbox
            // bars outside the 960x540 play area.
            uint masked_color = 0xFF;
            
            int bar_h = Cx.top_black_mask;
            int bar_w = Cx.left_black_mask;
            
            // A zero mask size means the display needs no bar on that axis, so nothing is drawn
            // for it.
            if (bar_h != 0)
            {
                // Each bar is made 10 percent thicker than the measured margin so it fully covers
                // the edge even after scaling rounds off. For example, a 60 px margin gives 66 px
                // bars, drawn from y = -66 to 0 and from 540 to 606.
                bar_h += bar_h / 10;
                Cx.DrawFlatSquare(0, -bar_h, 960, bar_h, masked_color);
                Cx.DrawFlatSquare(0, 540, 960, bar_h, masked_color);
            }
            
            if (bar_w != 0)
            {
                // The side bars use the same 10 percent overdraw as the top and bottom bars,
                // placed just left of x = 0 and just right of x = 960.
                bar_w += bar_w / 10;
                Cx.DrawFlatSquare(-bar_w, 0, bar_w, 540, masked_color);
                Cx.DrawFlatSquare(960, 0, bar_w, 540, masked_color);
            }
            
        }

        private void CalculateFPS()
        {

            // Time since the last fps sample, measured before the frame counter advances. It is
            // only used on the call where the counter reaches FPS_AVERAGE.
            int elapsed_time = (int) (Cx.CurrentTime() - fps_last_frame_time);
            int FPS_AVERAGE = 60;
            
            // Counts calls since the last sample. The estimate is refreshed once per 60 calls
            // rather than every frame, which smooths out jitter.
            n_frame_processed++;
            
            if (n_frame_processed == FPS_AVERAGE)
            {
                n_frame_processed = 0;
                
                if (elapsed_time != 0)
                {
                    // Frames per second from 60 frames over the elapsed time. With times in
                    // milliseconds, 60 frames in 1000 gives 60000 / 1000 = 60, and 60 frames in
                    // 1200 gives 50, using integer division.
                    fps = 1000 * FPS_AVERAGE / elapsed_time;
                }
                else
                {
                    // A zero elapsed time would divide by zero, so the reading drops to 0 instead.
                    fps = 0;
                }
                
                // Restarts the sampling window from now, so the next sample again spans exactly 60
                // calls.
                fps_last_frame_time = Cx.CurrentTime();
            }            
        }

        private void UpdateOverlayText(long current_time)
        {
            // While the delay set by SetInfoText has not run out, the text stays and its age is
            // stored for the drawing code. Once the delay has passed, the text is cleared, which
            // ends the overlay.
            if (current_time - UpdateOverlayText_start_time
                < UpdateOverlayText_delay_msec)
            {
                // The age is the time passed since SetInfoText. The subtraction is done in long,
                // then narrowed to int.
                DrawInfoText_time = (int) (current_time
                                           - UpdateOverlayText_start_time);
            }
            else
            {
                DrawInfoText_text = "";
            }
        }

        private void SetInfoText(string msg, long current_time, int delay_msec,
                                 bool isLeftSide)
        {
            // The message is upper-cased and its timer reset to 0. UpdateOverlayText then measures
            // the display time from current_time until delay_msec has passed.
            DrawInfoText_text = msg.ToUpper();
            DrawInfoText_time = 0;
            UpdateOverlayText_delay_msec = delay_msec;
            UpdateOverlayText_start_time = current_time;
            UpdateOverlayText_isLeftSide = isLeftSide;
        }

        public void TraceJoyCoord()
        {
        }

        private void DrawAkaneMantle(long current_time)
        {
            int slot;
            Entity segment;
            float size = 16F;

            // The mantle is hidden on the same alternate flicker frames as the heroine: counters 2
            // and 3 hide it, 0 and 1 show it, and so on. It is also hidden while her status equals
            // 8192.
            if (entity[0].flickering_counter / 2 % 2 == 1
                || entity[0].status == 8192)
            {
                return;
            }

            // Segments are drawn from slot 16 down to slot 1, so slot 1 ends up on top. The size
            // starts at 16 and loses 0.7 per step, leaving slot 1 at 16 - 15 * 0.7 = 5.5 px.
            for (slot = 16; slot >= 1; slot--)
            {
                segment = entity[slot];

                // Each segment is centred on its entity position by offsetting by half its size.
                // It is mirrored to match the heroine's facing.
                Cx.DrawSprite(id_mantle, segment.x - size / 2,
                              segment.y - size / 2, size, size,
                              0xFFFFFFFF, entity[0].isLeftFacing ? 0 : 1);
                size -= 0.7F;
            }

        }

        private void DrawAkane(long current_time)
        {
            int j_id_bob = 0;
            int j_state_fired = -1;

            float rotation;
            float k;

            Entity e;
            e = entity[0];

            uint rgb = 0xFFFFFFFF;

            // Flicker frames hide the heroine, except during the GAME_NINJUTSU phase, where she
            // always stays visible.
            if (e.flickering_counter / 2 % 2 == 1
                && game_phase != GAME_NINJUTSU)
            {
                return;
            }

            // j_state_fired is -1 when she is not firing, 0 for the first 80 time units after a
            // throw, and 1 after that. The branches below add it to a base frame to choose between
            // two throw poses.
            if (e.firing_start_time > -1)
            {
                j_state_fired = (current_time - e.firing_start_time) < 80 ? 0 : 1;
            }

            // The else-if chain checks the phase first, then status bits in a fixed order. The
            // first bit that matches sets the frame, so moving a branch changes which pose wins
            // when several bits are set.
            if (game_phase == GAME_NINJUTSU)
            {
                // Frame 26 is shown while game_phase_counter is below 30, then frame 25.
                j_id_bob = 25 + (game_phase_counter < 30 ? 1 : 0);
            }
            else if ((e.status & 16) != 0)
            {
                if(j_state_fired < 0)
                {
                    // Steps through 0, 1, 2, 3 every 200 time units. Step 3 is folded back to 1,
                    // giving the loop 0, 1, 2, 1, which the +20 below turns into frames 20, 21,
                    // 22, 21.
                    j_id_bob = (int) (((current_time - e.start_time) / 200) %
                                      4);
                    
                    if (j_id_bob > 2)
                    {
                        j_id_bob = 4 - j_id_bob;
                    }
                    
                    j_id_bob += 20;
                }
                else
                {
                    j_id_bob = j_state_fired + 10;
                }
                
            }
            else if ((e.status & 64) != 0)
            {
                if (j_state_fired < 0)
                {
                    if (e.bob_id == id_akane_kimono)
                    {
                        // The walk frame comes from the distance travelled since start_x, so the
                        // animation speed follows movement rather than the clock. With the
                        // id_akane_kimono sheet a frame lasts 4 px; with other sheets it lasts 12
                        // px. The +2 offset and modulo 8 give 0 to 7.
                        j_id_bob = ((int) (Math.Abs(e.start_x - e.x) / 4) + 2)
                            % 8;
                    }
                    else
                    {
                        j_id_bob = ((int) (Math.Abs(e.start_x - e.x) / 12) + 2)
                            % 8;
                    }
                    
                    // Folds 5, 6 and 7 back to 3, 2 and 1, so the walk goes back and forth through
                    // frames 0 to 4. For example, 36 px on the 12 px sheet gives 36 / 12 + 2 = 5,
                    // then 8 - 5 = 3.
                    if (j_id_bob > 4)
                    {
                        j_id_bob = 8 - j_id_bob;
                    }
                }
                else
                {
                    j_id_bob = j_state_fired + 10;
                }
            }
            else if ((e.status & 256) != 0)
            {
                if (j_state_fired < 0)
                {
                    // Frame 5 is shown for the first 100 time units after start_time, then frame
                    // 6.
                    j_id_bob = (current_time - e.start_time) < 100 ? 5 : 6;
                }
                else
                {
                    j_id_bob = j_state_fired + 12;
                }
            }
            else if ((e.status & 512) != 0)
            {
                j_id_bob = 5;
            }
            else if ((e.status & 1152) != 0)
            {
                if (j_state_fired < 0)
                {
                    j_id_bob = e.vy > 0 ? 8 : 7;
                }
                else
                {
                    j_id_bob = j_state_fired + 15;
                }
            }
            else if ((e.status & 2048) != 0)
            {
                // In this state the pose depends on the stick: pushing more than 0.1 away from the
                // facing direction shows frame 14, or 17 and 18 while throwing. Any other stick
                // position shows frame 9.
                if ((e.isLeftFacing && joy_x > 0.1F)
                    || (!e.isLeftFacing && joy_x < -0.1F))
                {
                    if (j_state_fired < 0)
                    {
                        j_id_bob = 14;
                    }
                    else
                    {
                        j_id_bob = j_state_fired + 17;
                    }
                }
                else
                {
                    j_id_bob = 9;
                }
            }
            else if ((e.status & ENTITY_STATUS_HIT) != 0)
            {
                j_id_bob = 19;
                // The tint cycles with time: the low byte of the elapsed time goes into green and
                // blue while red and alpha stay at 0xFF. This fades from red toward white every
                // 256 units; for example, value 128 gives 0xFF8080FF.
                byte value =
                    (byte) ((current_time - e.start_time) % (Byte.MaxValue + 1));
                rgb = 0xFF0000FF | ((uint) value << 16) | ((uint) value << 8);
            }
            //dead
            else if ((e.status & 8192) != 0)
            {
                // Frame 23 is shown while she is still moving vertically, and frame 24 once vy is
                // 0.
                j_id_bob = e.vy != 0 ? 23 : 24;
            }
            
            // No tilt is applied until the horizontal speed goes past 2. For example, vx = -5
            // gives a tilt of -3 / MAX_GRAVITY, leaning in the direction of travel.
            rotation = Math.Sign(e.vx)
                * (Math.Max(0, Math.Abs(e.vx) - 2) / MAX_GRAVITY);
            
            if (kunai_power_level > 1)
            {
                // k is 1.1 plus the absolute value of a small cosine term. The cosine angle moves
                // one degree every 5 time units and wraps at 360, so the enlarged copy pulses
                // slightly.
                k = Math.Abs(Cx.Cos((int) ((current_time / 5) % 360)) * 0.001f)
                    + 1.1f;

                // At higher kunai power, an enlarged copy is drawn first so it sits behind the
                // normal sprite. Its y is lowered by 39.5 * (k - 1), half the extra height.
                // Masking with 4278190207 (0xFF00007F) keeps only the red channel and caps alpha
                // at 0x7F, which makes it a half-transparent red aura.
                Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 1 + (39.5f * (k - 1)),
                                     80 * k, 79 * k,
                                     j_id_bob % 5 * 80,
                                     j_id_bob / 5 * 80 + 1,
                                     80, 79, rgb & 4278190207, rotation,
                                     (e.isLeftFacing ? 0 : 1), ref DrawAkane_center);
            }

            // Sheet cells are 80 px apart in a grid five frames wide. The crop starts at column j
            // % 5 and row j / 5, one pixel down, and is 79 px tall; for example, frame 12 crops
            // from (160, 161).
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 1, 80, 79,
                                 j_id_bob % 5 * 80,
                                 j_id_bob / 5 * 80 + 1,
                                 80,
                                 79, rgb, rotation, (e.isLeftFacing ? 0 : 1), ref DrawAkane_center);
        }

        private void DrawEnemyGeneric(ref Entity e, long current_time)
        {
            int j_id_bob = 0;
            float rotation;

            uint rgb = 0xFFFFFFFF;

            // Bits 32 and 64 (mask 96) choose the walk cycle. Dogs use a plain 4-frame loop
            // advancing every 20 px of travel; other enemies use the same 0 to 4 back-and-forth as
            // the heroine, at 12 px per step.
            if ((e.status & 96)
                != 0)
            {
                if (e.type == ENTITY_TYPE_DOG)
                {
                    j_id_bob = (int) Math.Abs(e.start_x - e.x) / 20 % 4;
                }
                else
                {
                    j_id_bob = ((int) (Math.Abs(e.start_x - e.x) / 12) + 2)
                        % 8;
                    
                    if (j_id_bob > 4)
                    {
                        j_id_bob = 8 - j_id_bob;
                    }
                }
            }
            
            // Firing overrides the walk frame: frame 7 for the first 400 time units after
            // firing_start_time, then frame 8.
            if (e.firing_start_time > -1)
            {
                j_id_bob = (current_time - e.firing_start_time) < 400 ? 7 : 8;
            }
            
            // Being hit overrides firing and shows frame 3, with the same red-to-white tint cycle
            // as the heroine. A monk hit while firing keeps frame 8 instead.
            if ((e.status & ENTITY_STATUS_HIT) != 0)
            {
                j_id_bob = 3;
                
                if (e.firing_start_time > -1 && e.type == ENTITY_TYPE_MONK)
                {
                    j_id_bob = 8;
                }
                
                byte value =
                    (byte) ((current_time - e.start_time) % (Byte.MaxValue + 1));
                rgb = 0xFF0000FF | ((uint) value << 16) | ((uint) value << 8);
            }

            rotation = Math.Sign(e.vx)
                * (Math.Max(0, Math.Abs(e.vx) - 2) / MAX_GRAVITY);
            // Dog sprites never tilt, whatever their speed.
            if (e.type == ENTITY_TYPE_DOG)
            {
                rotation = 0;
            }
            
            //dead
            if ((e.status & 8192) != 0)
            {
                j_id_bob = e.vy != 0 ? 5 : 6;
            }
            
            // Uses the same five-column, 80 px grid as the heroine and shares DrawAkane_center
            // with her.
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 1, 80, 79,
                                 j_id_bob % 5 * 80,
                                 j_id_bob / 5 * 80 + 1,
                                 80,
                                 79, rgb, rotation, (e.isLeftFacing ? 0 : 1), ref DrawAkane_center);
        }

        private void DrawEnemyStalactite(ref Entity e, long current_time)
        {
            int j_offset_x = 0;
            int shake_x = 0;
            int j_offset_y = 0;
            uint rgb = 0xFFFFFFFF;
            
            // During the first 32 counts with status bit 16, the sprite jitters by 2 px every
            // other pair of counts. Only the bottom 2 * status_counter rows of the 64 px frame are
            // shown. For example, counter 10 gives j_offset_y 44, which crops rows 44 to 63 and
            // draws them 20 px tall.
            if ((e.status & 16) != 0
                && e.status_counter < 32)
            {
                shake_x = e.status_counter / 2 % 2 == 0 ? -2 : 2;
                j_offset_y = 64 - e.status_counter * 2;
            }
            
            if ((e.status & 8192) != 0)
            {
                // When dead, the frame steps through columns 1 to 4, one every 4 counts. From
                // counter 16 upward the column would be 5, so nothing is drawn.
                j_offset_x = (e.status_counter / 4 + 1);
                if (j_offset_x > 4)
                {
                    return;
                }
            }
            
            Cx.DrawSpriteCropped(e.bob_id, e.x + shake_x, e.y, 96,
                                 64 - j_offset_y, j_offset_x * 96,
                                 j_offset_y, 96, 64 - j_offset_y, rgb, 0,
                                 (e.isLeftFacing ? 0 : 1), ref DrawEnemyStalactite_center);
        }

        private void DrawEnemySpikes(ref Entity e, long current_time)
        {
            int j_offset_x = 0;
            int cycle_pos;
            
            uint rgb = 0xFFFFFFFF;
            
            // Only subtypes above 1 animate; others always show column 0. Subtype 2 starts at
            // phase 0, and any higher subtype is shifted by half of the 240-count cycle, so the
            // two groups rise in turn.
            if (e.subtype > 1)
            {
                cycle_pos =
                    (e.status_counter + (e.subtype == 2 ? 0 : 120)) % 240;
                
                if (cycle_pos < 120)
                {
                    // In the first 120 counts of the cycle, the spikes rise over counts 0 to 20
                    // (frame = count / 2, up to 10), hold frame 11 until 108, then drop back as
                    // 120 - count. For example, count 115 gives frame 5. Counts 120 to 239 stay at
                    // frame 0.
                    j_offset_x = cycle_pos < 21 ? cycle_pos / 2
                                                             : (cycle_pos
                                                                < 109
                                                                   ? 11
                                                                   : 120
                                                                   - cycle_pos);
                }
            }

            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y, 32, 32, j_offset_x * 32, 0,
                                 32, 32, rgb, 0, 0, ref DrawEnemySpikes_center);
        }

        private void DrawBoss_1(ref Entity e, long current_time)
        {

            int j_id_bob = 0;
            float rotation;

            uint rgb = 0xFFFFFFFF;
            
            // Subtypes above 0 take frame 0 of the two 256 px columns; all others take frame 1.
            j_id_bob = e.subtype > 0 ? 0 : 1;

            // Each draw during flicker uses up one count of flickering_counter and tints the
            // sprite red. A boss whose status equals 8192 stays red-tinted for good.
            if (e.flickering_counter > 0 || e.status == 8192)
            {
                e.flickering_counter -= 1;
                rgb = 0xFF0000FF;
            }
            
            // When dead, the angle is (start_time - current_time) / 500. It grows more negative as
            // time passes, so the boss keeps spinning. Otherwise it uses the same speed-based tilt
            // as the heroine.
            rotation = e.status == 8192
                ? ((e.start_time - current_time) / 500F)
                : Math.Sign(e.vx) * (Math.Max(0, Math.Abs(e.vx) - 2) / MAX_GRAVITY);
            
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 1, 256, 279,
                                 j_id_bob * 256, 1, 256, 279, rgb, rotation,
                                 (e.isLeftFacing ? 0 : 1), ref DrawBoss_1_center);

            // Past count 500 of cut scene 2, an arrow sprite is drawn above and left of the boss.
            // Its x sways by |Sin| / 11, with the angle moving 4 degrees per count.
            if (game_phase == GAME_CUTSCENE
                && game_cut_scene == 2
                && game_phase_counter > 500)
            {
                Cx.DrawSprite(id_target_arrow,
                              e.x - 150
                              + Math.Abs(
                                         Cx.Sin(
                                                ((game_phase_counter
                                                  - 500) * 4)
                                                % 360)) / 11, e.y - 240, 48, 48,
                              0xFFFFFFFF, 0);
            }
        }

        private void DrawBoss_2(ref Entity e, long current_time)
        {
            int j_id_bob = 0;
            float rotation;

            uint rgb = 0xFFFFFFFF;
            
            if ((e.status & 64) != 0)
            {
                // Counts 0 to 79 repeat in steps of 10, giving 0, 1, 2, 3, 4, 5, 6, 7. Step 3
                // becomes 1 and steps 4 to 7 become 0, so the loop is 0, 1, 2, 1 followed by a
                // rest on frame 0.
                j_id_bob = (e.status_counter / 10) % 8;
                if (j_id_bob == 3)
                {
                    j_id_bob = 1;
                }
                
                if (j_id_bob > 3)
                {
                    j_id_bob = 0;
                }
            }
            else
                {
                    if ((e.status & 1048576)
                        != 0)
                        {
                            // Counts below 32 step the frame down from 5 to 3 (5 - count / 2),
                            // where it stays.
                            if (e.status_counter < 32)
                            {
                                j_id_bob = Math.Max(3,
                                                    5
                                                    -
                                                    e.status_counter
                                                    / 2);
                            }
                            else if (e.status_counter < 32 + 4 + 112)
                            {
                                // From count 32 to 147, the frame rises by one per count starting
                                // at 4 and holds at 11.
                                j_id_bob = Math.Min(11,
                                                    (e.status_counter
                                                     -
                                                     32) + 4);
                            }
                            else
                            {
                                // From count 148 on, the frame falls by one every 2 counts
                                // starting at 10 and stops at 5.
                                j_id_bob = Math.Max(5,
                                                    10
                                                    -
                                                    ((e.status_counter
                                                      -
                                                      148) / 2));
                            }
                        }
                }

            /* flickering logic and stroke upon defeat*/
            if (e.flickering_counter > 0 || e.status == 8192)
            {
                e.flickering_counter -= 1;
                rgb = 0xFF0000FF;
            }
            
            rotation = e.status == 8192
                ? ((e.start_time - current_time) / 500F)
                : 0;
            
            // This sheet is six columns wide, each 270 px apart, with rows 240 apart starting one
            // pixel down; the crop is 270x236. For example, frame 8 crops from (540, 241).
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 12, 270, 236,
                                 j_id_bob % 6 * 270, 1 + 240 * (j_id_bob / 6),
                                 270, 236, rgb, rotation,
                                 (e.isLeftFacing ? 0 : 1), ref DrawBoss_2_center);
            
            if (game_phase == GAME_CUTSCENE
                && game_cut_scene == 1
                && game_phase_counter > 640)
            {
                Cx.DrawSprite(id_target_arrow,
                              e.x - 48
                              + Math.Abs(
                                         Cx.Sin(
                                                ((game_phase_counter
                                                  - 640) * 4)
                                                % 360)) / 11, e.y - 160, 48, 48,
                              0xFFFFFFFF, 0);
            }
        }

        private void DrawBoss_3(ref Entity e, long current_time)
        {
            int j_id_bob = 0;
            float rotation;

            uint rgb = 0xFFFFFFFF;
            
            // Unlike the other bosses, the frame comes from exact status values rather than bit
            // tests. Status 128 shows frame 2, status 256 shows frame 1, and everything else shows
            // frame 0.
            if (e.status == 128)
            {
                j_id_bob = 2;
            }
            else
                {
                    if (e.status == 256)
                    {
                        j_id_bob = 1;
                    }
                }
            
            /* flickering logic and stroke upon defeat*/
            if (e.flickering_counter > 0 || e.status == 8192)
            {
                e.flickering_counter -= 1;
                rgb = 0xFF0000FF;
            }
            
            rotation = e.status == 8192
                ? ((e.start_time - current_time) / 500F)
                : 0;
            
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 8, 270, 270,
                                 j_id_bob * 270, 1, 270, 270, rgb, rotation,
                                 (e.isLeftFacing ? 0 : 1), ref DrawBoss_3_center);
        }

        private void DrawBoss_4(ref Entity e, long current_time)
        {
            int frame_size;
            float rotation;

            uint rgb = 0xFFFFFFFF;
            uint rgb_inner_light;
            
            Vector2 v;
            Entity hero;
            hero = entity[0];
            
            /* flickering logic and stroke upon defeat*/
            if (e.flickering_counter > 0 || e.status == 8192)
            {
                e.flickering_counter -= 1;
                rgb = 0xFF0000FF;
            }
            else if (e.status == 32)
            {
                // While status is 32, brightness rises with status_counter: the value counter *
                // 2.55 goes into red, green and blue with alpha 255. Count 50 gives 127 per
                // channel, and count 100 gives 255, which is untinted.
                rgb_inner_light = (uint) (e.status_counter * 2.55F);
                rgb = rgb_inner_light << 24 | rgb_inner_light << 16
                    | rgb_inner_light << 8 | 255;
            }
            
            rotation = e.status == 8192
                ? ((e.start_time - current_time) / 500F)
                : e.vx / 40F;
            // The sheet holds three 256 px layers side by side: column 1 is drawn first, column 2
            // in the middle, and column 0 last, on top.
            frame_size = 256;
            
            /* main object (border) */
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y, frame_size, frame_size, frame_size, 0, frame_size, frame_size,
                                 rgb, rotation, 0, ref DrawBoss_4_center);

            if (e.status != 8192)
            {
                // The middle layer is pushed 10 px along the unit vector from the boss toward the
                // heroine, so it leans toward her. In status 32 the push is set to zero, keeping
                // the layer centred.
                v = Vector2.Normalize(new Vector2(hero.x - e.x, hero.y - e.y));
                
                if (e.status == 32)
                {
                    v.X = 0;
                    v.Y = 0;
                }
                
                Cx.DrawSpriteCropped(e.bob_id, e.x + v.X * 10, e.y + v.Y * 10,
                                     frame_size, frame_size, 2 * frame_size, 0, frame_size, frame_size, rgb, rotation,
                                     0, ref DrawBoss_4_center);
            }
            
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y, frame_size, frame_size, 0, 0, frame_size, frame_size, rgb,
                                 rotation, 0, ref DrawBoss_4_center);
        }

        private void DrawBoss_5(ref Entity e, long current_time)
        {
            // The fifth boss reuses the Hiromi drawing routine unchanged.
            DrawHiromi(ref e, current_time);
        }

        private void DrawHiromi(ref Entity e, long current_time)
        {
            int j_id_bob = 0;

            uint rgb = 0xFFFFFFFF;
            
            /* flickering logic and stroke upon defeat*/
            if (e.flickering_counter > 0 || e.status == 8192)
            {
                // Flickering only counts down and tints red outside cut scenes, so during a cut
                // scene the counter keeps its value.
                if (game_phase != GAME_CUTSCENE) /* don't flicker at the first encounter */
                    {
                        e.flickering_counter -= 1;
                        rgb = 0xFF0000FF;
                    }
            }

            // 2097216 tests bits 2097152 and 64. Either one picks the walk cycle, which advances
            // every 6 px of travel and goes back and forth through frames 0 to 4.
            if ((e.status & 2097216) != 0)
            {
                j_id_bob = ((int) (Math.Abs(e.start_x - e.x) / 6) + 2) % 8;
                if (j_id_bob > 4)
                {
                    j_id_bob = 8 - j_id_bob;
                }
            }
            else
                {
                    if ((e.status & 1048576) != 0)
                    {
                        // In the 1048576 state, the frame rises one step every 5 counts from 5 up
                        // to a cap of 9, then returns to 5 after count 120. For example, count 12
                        // gives 12 / 5 + 5 = 7.
                        if (e.status_counter > 120)
                        {
                            j_id_bob = 5;
                        }
                        else
                            {
                                j_id_bob = e.status_counter / 5 + 5;
                                if (j_id_bob > 9)
                                {
                                    j_id_bob = 9;
                                }
                            }
                    }
                    else
                        {
                            if ((e.status & 8192) != 0)
                            {
                                j_id_bob = e.vy != 0 ? 23 : 24;
                            }
                        }
                }

            // Drawn with no tilt, on the same five-column 80 px grid and centre as the heroine.
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 1, 80, 79,
                                 j_id_bob % 5 * 80,
                                 j_id_bob / 5 * 80 + 1,
                                 80,
                                 79, rgb, 0, (e.isLeftFacing ? 0 : 1), ref DrawAkane_center);
        }

        private void DrawEnemies(long current_time)
        {
            Entity e;
            int j_id_entity = 0;
            
            for (j_id_entity = 0; j_id_entity < MAX_ENTITIES; j_id_entity++)
            {
                e = entity[j_id_entity];
                // Type checks use bit masks, so one type value can select a drawing routine
                // through any matching bit. Bosses, however, must match ENTITY_TYPE_BOSS exactly.
                if ((e.type & 98672) != 0)
                {
                    DrawEnemyGeneric(ref e, current_time);
                }
                
                if ((e.type & ENTITY_TYPE_STALACTITE) != 0)
                {
                    DrawEnemyStalactite(ref e, current_time);
                }
                
                if ((e.type & ENTITY_TYPE_SPIKES) != 0)
                {
                    DrawEnemySpikes(ref e, current_time);
                }

                if (e.type == ENTITY_TYPE_BOSS)
                    {
                        // Stage 0 uses the fifth boss whatever the world. Otherwise the world
                        // number picks the routine, and a world outside 1 to 5 draws no boss.
                        if (actual_world == 5 || actual_stage == 0)
                        {
                            DrawBoss_5(ref e, current_time);
                        }
                        else if (actual_world == 2)
                        {
                            DrawBoss_2(ref e, current_time);
                        }
                        else if (actual_world == 3)
                        {
                            DrawBoss_3(ref e, current_time);
                        }
                        else if (actual_world == 4)
                        {
                            DrawBoss_4(ref e, current_time);
                        }
                        else if (actual_world == 1)
                        {
                            DrawBoss_1(ref e, current_time);
                        }
                    }
            }
        }

        private void DrawKimonoPiece(ref Entity e, long current_time)
        {
            // Cycles frames 2, 3 and 4, one every 200 time units.
            int j_id_animation = 2 + (int)(current_time / 200 % 3);
            // A piece already collected shows frame 0. A negative subtype skips the lookup and
            // keeps the animation.
            if (e.subtype >= 0 && isKimonoPieceTaken[e.subtype])
            {
                j_id_animation = 0;
            }
            Cx.DrawSpriteCropped(e.bob_id, e.x, e.y + 1, 48, 47,
                                 j_id_animation * 48, 0, 48, 47, 0xFFFFFFFF, 0, 0, ref DrawKimonoPiece_center);
        }

        private void DrawBonuses(long current_time)
        {
            int i = 0;
            
            for (i = 0; i < MAX_ENTITIES; i++)
            {
                Entity e = entity[i];

                if ((e.type & ENTITY_TYPE_KIMONO_PIECE) != 0)
                {
                    DrawKimonoPiece(ref e, current_time);
                }

                if ((e.type & ENTITY_TYPE_BONUS) != 0)
                {
                    // Each bonus is the top-left 32x32 frame of its sheet and shares the HUD
                    // centre setting.
                    Cx.DrawSpriteCropped(e.bob_id, e.x, e.y, 32, 32, 0, 0, 32,
                                         32, 0xFFFFFFFF, 0, 0, ref DrawHUD_center);
                }
            }
        }

        internal void DrawSingleTile(float x_screen, float y_screen, int n, int id_tile)
        {
            int tile_size = map.tile_size;

            // The tile sheet holds 10 tiles per row. Each cell is tile_size + 2 px wide, with a 1
            // px border that is skipped. For example, with 32 px tiles, tile 14 crops from (4 * 34
            // + 1, 1 * 34 + 1) = (137, 35).
            Cx.DrawSpriteCropped(id_tile, x_screen, y_screen, tile_size,
                                 tile_size, n % 10 * (tile_size + 2) + 1,
                                 n / 10 * (tile_size + 2) + 1, tile_size,
                                 tile_size, 0xFFFFFFFF, 0, 0);
        }

        private void DrawMovingPlatform(ref Entity e, long current_time)
        {
            int tile_size = map.tile_size;
            
            float x_draw;
            float y_draw;

            float current_x;
            
            x_draw = e.x;
            y_draw = e.y + e.cbox_y1;

            // Tile 3 is placed one tile to the left of cbox_x1 as the left cap.
            DrawSingleTile(x_draw + e.cbox_x1 - tile_size, y_draw, 3,
                           /* left part */ e.bob_id);

            current_x = e.cbox_x1;
            // Tile 4 is repeated from cbox_x1 in steps of tile_size while the position stays below
            // cbox_x2. Tile 5 then goes at the first position past the end. For example, cbox 0 to
            // 64 with 32 px tiles puts the caps at -32 and 64 and the middles at 0 and 32.
            while (current_x < e.cbox_x2)
            {
                DrawSingleTile(x_draw + current_x, y_draw, 4,
                               /* middle part */ e.bob_id);
                current_x += tile_size;
            }

            DrawSingleTile(x_draw + current_x, y_draw, 5,
                           /* right part */ e.bob_id);
        }

        private void DrawMovingPlatforms(long current_time)
        {
            int i;
            
            for (i = 0; i < MAX_ENTITIES; i++)
            {
                Entity e = entity[i];

                if ((e.type & ENTITY_TYPE_MOVING_PLATFORM) != 0)
                {
                    DrawMovingPlatform(ref e, current_time);
                }
            }
        }

        private void DrawEnemyShotsAndParticles(long current_time)
        {
            int i = 0, j_id_bob;
            
            int w, h;
            
            uint j_mask;
            float rotation;

            Entity oe;
            
            for (; i < MAX_ENTITIES; i++)
            {
                oe = entity[i];

                // One shared frame for shots: steps of 100 time units through 0, 1, 2, 3, with 3
                // folded to 1, giving 0, 1, 2, 1.
                j_id_bob = (int) (current_time - oe.start_time) / 100 % 4;
                if (j_id_bob == 3)
                {
                    j_id_bob = 1;
                }

                if (oe.type == ENTITY_TYPE_ENEMY_KUNAI)
                {
                    w = 48;
                    h = 48;
                    
                    // The angle comes from Cx.aTan of the velocity. The velocity is scaled by 1000
                    // before the integer cast so small fractions are not lost, and the result is
                    // then converted from degrees to radians.
                    rotation = MathHelper.ToRadians(Cx.aTan((int) (oe.vx * 1000),
                                               (int) (oe.vy * 1000)));
                    
                    Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w, h,
                                         j_id_bob * w, 0, w, h, 0xFFFFFFFF,
                                         rotation, 0,
                                         ref DrawEnemyShotsAndParticles_center_enemy);
                }

                if (oe.type == ENTITY_TYPE_MONK_HAT)
                    {
                        w = 80;
                        h = 80;
                        
                        // Normally the tilt follows vx; with the dead status only downward
                        // speed tilts it, in the direction of vx.
                        rotation = (oe.status != 8192)
                            ? (oe.vx / 30)
                            : (Math.Sign(oe.vx) * (Math.Max(0, (oe.vy / 5))));
                        
                        Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w, h,
                                             j_id_bob * w, 0, w, h, 0xFFFFFFFF,
                                             rotation, 0,
                                             ref DrawAkane_center);
                    }
            }
            
            // Each particle type has its own pass over the entities, so every type is drawn above
            // all types from earlier passes, whatever their slot order.
            i = 0;
            for (; i < MAX_ENTITIES; i++)
            {
                oe = entity[i];
                if (oe.type == ENTITY_TYPE_PARTICLE_HIT)
                {
                    w = 48;
                    h = 48;

                    rotation = MathHelper.ToRadians(Cx.aTan((int) (oe.vx * 1000),
                                               (int) (oe.vy * 1000)));

                    // Alpha is the time left until start_time, capped at 0 to 255, so the hit
                    // spark fades out as that moment approaches; for example, 100 units left gives
                    // alpha 100. The 48 px frame is drawn at half size.
                    j_mask = (uint)Cx.Clamp(oe.start_time - current_time,0,255);

                    Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w / 2, h / 2,
                                         0, 0, w, h, 0xFFFFFF00 | j_mask, rotation, 0,
                                         ref DrawEnemyShotsAndParticles_center_enemy);
                }
            }
            
            i = 0;
            for (; i < MAX_ENTITIES; i++)
            {
                oe = entity[i];
                if (oe.type == ENTITY_TYPE_PARTICLE_SMOKE)
                    {
                        w = 48;
                        h = 48;
                        // Smoke fades over 765 units: the remaining time capped at 765 and divided
                        // by 3 gives alpha 255 down to 0.
                        j_mask = (uint)(Cx.Clamp(oe.start_time - current_time,0,765) / 3);

                        Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w / 2, h / 2,
                                             0, 0, w, h, 0xFFFFFF00 | j_mask, 0, 0,
                                             ref DrawEnemyShotsAndParticles_center_enemy);
                    }
            }
            
            i = 0;
            for (; i < MAX_ENTITIES; i++)
            {
                oe = entity[i];
                if (oe.type == ENTITY_TYPE_PARTICLE_SNOW)
                {
                    w = 16;
                    h = 16;
                    j_mask = 0xFFFFFFFF;
                    
                    Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w / 2, h / 2,
                                         0, 0, w, h, j_mask, 0, 0,
                                         ref DrawEnemyShotsAndParticles_center_snow);
                }
            }
            
            i = 0;
            for (; i < MAX_ENTITIES; i++)
            {
                oe = entity[i];
                if (oe.type == ENTITY_TYPE_PARTICLE_WATER)
                {
                    // The size shrinks with the remaining time: up to 240 units divided by 5 gives
                    // at most 48, drawn at half that.
                    w = (int) (Cx.Clamp(oe.start_time - current_time, 0, 240) / 5);
                    h = w;

                    // The base colour sets red to 0xF0 with green and blue at 0. The alpha fades
                    // in by 20 per count over the first 10 counts (0 to 180), then follows the
                    // remaining time capped at 200.
                    j_mask = 0xF0000000;
                    if (oe.status_counter < 10)
                    {
                        j_mask |= (uint) (oe.status_counter * 20);
                    }
                    else
                    {
                        j_mask
                            |= (uint) Cx.Clamp(
                                               (oe.start_time - current_time),
                                               0, 200);
                    }

                    rotation = MathHelper.ToRadians(Cx.aTan((int) (oe.vx * 1000),
                                               (int) (oe.vy * 1000)));

                    Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w / 2, h / 2,
                                         0, 0, 48, 48, j_mask, rotation, 0,
                                         ref DrawEnemyShotsAndParticles_center_enemy);
                }
            }
            
            i = 0;
            for (; i < MAX_ENTITIES; i++)
            {
                oe = entity[i];
                if ((oe.type & ENTITY_TYPE_MANEKINEKO_FRAGMENT) != 0)
                {
                    w = 16;
                    h = 16;
                    rotation = Math.Sign(oe.vx) * (Math.Max(0, (oe.vy / 5)));
                    // The subtype picks one quarter of a 32x32 sheet: subtypes 0 and 1 use x = 0,
                    // subtypes 2 and 3 use x = 16, and odd subtypes use y = 16. Each fragment
                    // tilts by vy / 5 in the direction of vx, and only while falling.
                    Cx.DrawSpriteCropped(oe.bob_id, oe.x, oe.y, w, h,
                                         oe.subtype < 2 ? 0 : w,
                                         oe.subtype % 2 == 0 ? 0 : h, w, h,
                                         0xFFFFFFFF, rotation, 0,
                                         ref DrawEnemyShotsAndParticles_center);
                }

            }
        }
        
//Bobs in map data
        private void
            DrawMapBackground_1_DrawSingleLayer(int layer, float x, float y,int h, uint color,
                                   long current_time)
        {
            
            // The 1280 px strip is drawn at x. A second copy is added on the left when x is above
            // 0, or on the right when the strip ends before the 960 px screen edge; for example, x
            // = -500 ends at 780 and needs the right copy.
            Cx.DrawSprite(id_map_background + layer, x,
                          y,1280, h, color, 0);
            
            if (x > 0)
            {
                Cx.DrawSprite(id_map_background + layer,
                              x - 1280, y,1280, h, color, 0);
            }
            
            if (x + 1280 < 960)
            {
                Cx.DrawSprite(id_map_background + layer,
                              x + 1280, y,1280, h, color, 0);
            }
        }
        
        private void
            DrawMapBackground_1(float x, float k, uint color, long current_time,
                                bool isDrawingForeground)
        {
            float y = 0;
            // This world has no foreground layer.
            if (isDrawingForeground)
            {
                return;
            }

            // Each layer's offset is x divided by its own factor and wrapped at 1280, so lower
            // layers with smaller divisors scroll faster. Layers 5 and 6 also drift with the
            // clock.
            DrawMapBackground_1_DrawSingleLayer(0,-(x/7 % 1280),y,540,color,current_time);
            // Layers are stacked downward, and each gap grows by a multiple of k. This shifts
            // lower layers more as k changes, giving vertical parallax.
            y += 90+k*4;
            DrawMapBackground_1_DrawSingleLayer(5,-((x / 5 + current_time / 40F)
                               % 1280),y,128,color,current_time);
            y += 142+k*6;
            DrawMapBackground_1_DrawSingleLayer(6,-((x / 6 + current_time / 60F)
                               % 1280),y,64,color,current_time);
            y += 96+k*8;
            DrawMapBackground_1_DrawSingleLayer(1,-(x / 6 % 1280),y,128,color,current_time);
            y += 10+k*10;
            DrawMapBackground_1_DrawSingleLayer(2,-(x / 5 % 1280),y,128,color,current_time);
            y += 36+k*12;
            DrawMapBackground_1_DrawSingleLayer(3,-(x / 4 % 1280),y,128,color,current_time);
            y +=16+k*16;
            DrawMapBackground_1_DrawSingleLayer(4,-(x / 3 % 1280),y,150,color,current_time);
        }

        private void
            DrawMapBackground_2(float x_base, float k, uint color, long current_time,
                                bool isDrawingForeground)
        {
            int i;
            float x_cur,y_cur;
            
            // Each entry is one 160 px slot of the skyline. Zero leaves a gap, and any other value
            // v draws sprite id_map_background + v - 1.
            byte[] skyline_layout = new byte[]{3,3,4,0,0,0,5,6,3,3,6,4,0,5,3,6,6,3,3,4,0,5,3,4,5};

            if (isDrawingForeground)
            {
                return;
            }

            Cx.DrawSprite(id_map_background, 0, 0, 960, 540,
                          color, 0);

            // This 960x270 band scrolls with time alone and is drawn twice, 960 px apart, so it
            // always fills the width.
            x_cur = -(current_time / 40F % 960);
            Cx.DrawSprite(id_map_background + 1, x_cur, 0, 960, 270,
                          color, 0);
            Cx.DrawSprite(id_map_background + 1, x_cur + 960, 0, 960,
                          270, color, 0);
            
            y_cur = 220 + 64 * k;

            i=0;
            // The skyline scrolls at a third of the camera speed and repeats every 25 * 160 = 4000
            // px. Walking starts from the first entry at the wrapped offset and goes right until
            // past the screen.
            x_cur = -(x_base/3 % (skyline_layout.Length*160));
            while(x_cur<960)
                {
                    if(skyline_layout[i]!=0)
                        {
                            Cx.DrawSprite(id_map_background+skyline_layout[i]-1,x_cur,y_cur,
                                          160, 224, color, 0);
                        }
                    i=(i+1)%skyline_layout.Length;
                    x_cur+=160;
                }

            y_cur=444+32*k;
            // The bottom row repeats one 128x96 sprite, scrolling at half the camera speed.
            x_cur = -(x_base / 2 % 128);
            while(x_cur<960)
                {
                    Cx.DrawSprite(id_map_background + 6, x_cur,y_cur,128, 96, color, 0);
                    x_cur+=128;
                }
        }
        
        private void
            DrawMapBackground_3(float x_base, float k, uint color, long current_time,
                                bool isDrawingForeground)
        {
            float x;

            if (isDrawingForeground)
            {
                // In the foreground pass, a large sprite appears every 2000 px, moving 1.3 times
                // faster than the camera. A second copy is offset by 0.3 times its distance from
                // screen centre (480), so the two spread apart toward the edges.
                x = -(x_base * 1.3F % 2000);
                while (x < 960)
                {
                    Cx.DrawSprite(id_map_background + 5, x, (k - 1) * 256, 800, 270 * 2,
                                  color & 0xFFFFFFFF, 0);
                    Cx.DrawSprite(id_map_background + 5, x + ((x - 480) * 0.3F), (k - 1) * 256,
                                  800, 270 * 2, color & 0xFFFFFFFF, 0);
                    x += 2000;
                }

                return;
            }
            
            Cx.DrawSprite(id_map_background, 0, 0, 960, 540,
                          color, 0);

            // Four full-screen layers, each 1920 px wide, scroll at 0.1 to 0.4 of the camera
            // speed. Each is repeated until it passes x = 960.
            x = -(x_base * 0.1F % (1920));
            while (x < 960)
            {
                Cx.DrawSprite(id_map_background + 1, x, 0, 1920, 540,
                              color, 0);
                x += 1920;
            }

            x = -(x_base * 0.2F % (1920));
            while (x < 960)
            {
                Cx.DrawSprite(id_map_background + 2, x, 0, 1920, 540,
                              color, 0);
                x += 1920;
            }

            x = -(x_base * 0.3F % (1920));
            while (x < 960)
            {
                Cx.DrawSprite(id_map_background + 3, x, 0, 1920, 540,
                              color, 0);
                x += 1920;
            }

            x = -(x_base * 0.4F % (1920));
            while (x < 960)
            {
                Cx.DrawSprite(id_map_background + 4, x, 0, 1920, 540,
                              color, 0);
                x += 1920;
            }
        }
        
        private void
            DrawMapBackground_4_DrawFog(float x_base, float y, float speed_scale,
                                        uint base_color, uint fog_color,
                                        long current_time)
        {
            float j;
            float alpha_ratio;
            
            uint sr;
            uint sg;
            uint sb;
            uint sa;

            uint color;
            
            // All four channels of the fog colour, alpha included, are scaled by the base colour's
            // alpha over 255. For example, base alpha 0x80 roughly halves each channel.
            alpha_ratio = (float) (base_color & 0x000000FF) / 255;
            
            sr = (uint) ((float) ((fog_color & 0xFF000000) >> 24) * alpha_ratio);
            sg = (uint) ((float) ((fog_color & 0x00FF0000) >> 16) * alpha_ratio);
            sb = (uint) ((float) ((fog_color & 0x0000FF00) >> 8) * alpha_ratio);
            sa = (uint) ((float) (fog_color & 0x000000FF) * alpha_ratio);

            color = sr << 24 | sg << 16 | sb << 8 | sa;
                
            // The scroll is speed_scale * x_base plus speed_scale² * 0.1 * current_time, wrapped
            // at 960. Copies are tiled every 960 px across the screen.
            for (j = -((x_base + current_time * speed_scale * 0.1F)
                 * speed_scale % 960); j < 960; j += 960)
            {
                Cx.DrawSprite(id_map_background + 6, j, y, 960, 256, color, 0);
            }
        }

        private void
            DrawMapBackground_4(float x_base, float k, uint color, long current_time,
                                bool isDrawingForeground)
        {
            float j = 0;

            uint a;
            
            a = 0xFF;
            if (isDrawingForeground)
            {
                return;
            }

            /* fade in, fade out of the 4th level when its boss fight begins */
            if (actual_world == 4 && actual_stage == 3)
            {
                // During cut scene 1 the fade value falls from 255 by one per count. In other cut
                // scenes it rises by one per count up to 255. While a boss entity exists and a
                // game is running, it is 0.
                if (game_phase == GAME_CUTSCENE)
                {
                    if (game_cut_scene == 1)
                    {
                        a = (uint) Math.Max(0, 255 - game_phase_counter);
                    }
                    else
                    {
                        a = (uint) Math.Min(255, game_phase_counter);
                    }
                }
                else if (GetUniqueEntityId(ENTITY_TYPE_BOSS) >= 0
                    && game_phase != NO_GAME)
                {
                    a = 0;
                }
                else
                {
                    a = 0xFF;
                }

                // The fade value goes into red, green and blue with alpha left at 0xFF, so layers
                // darken toward black rather than turning transparent. Fog dimming reads only the
                // alpha byte, so the fog is not dimmed by this fade.
                color = a << 24 | a << 16 | a << 8 | 0xFF;
            }
            
            /* Background landscape */
            for (j = -(x_base * 0.07F % 960); j < 960; j += 960)
            {
                // Six landscape layers scroll at 0.07 to 0.5 of the camera speed, with a fog band
                // drawn after each one. Deeper fog bands sit lower and move faster.
                Cx.DrawSprite(id_map_background, j, 0, 960, 540,
                              color, 0);
            }

            DrawMapBackground_4_DrawFog(x_base,-14,0.08F,color,0xD4BAA8FF,current_time); 
            
            for (j = -(x_base * 0.1F % 960); j < 960; j += 960)
            {
                Cx.DrawSprite(id_map_background + 1, j, 0, 960, 540, color, 0);
            }
            
            DrawMapBackground_4_DrawFog(x_base,30,0.15F,color,0xD7BDACFF,current_time); 
            
            for (j = -(x_base * 0.2F % 960); j < 960; j += 960)
            {
                Cx.DrawSprite(id_map_background + 2, j, 0, 960, 540, color, 0);
            }

            DrawMapBackground_4_DrawFog(x_base,54,0.25F,color,0xDCC7B0FF,current_time); 
            
            for (j = -(x_base * 0.3F % 960); j < 960; j += 960)
            {
                Cx.DrawSprite(id_map_background + 3, j, 0, 960, 540, color, 0);
            }

            DrawMapBackground_4_DrawFog(x_base,98,0.35F,color,0xDEC9C1FF,current_time); 
            
            for (j = -(x_base * 0.4F % 960); j < 960; j += 960)
            {
                Cx.DrawSprite(id_map_background + 4, j, 0, 960, 540, color, 0);
            }

            DrawMapBackground_4_DrawFog(x_base,189,0.45F,color,0xC1A7A7FF,current_time); 
            
            for (j = -(x_base * 0.5F % 960); j < 960; j += 960)
            {
                Cx.DrawSprite(id_map_background + 5, j, 0, 960, 540, color, 0);
            }
            
            DrawMapBackground_4_DrawFog(x_base,284,0.6F,color,0xB3A2B1FF,current_time); 
        }
    }
}
