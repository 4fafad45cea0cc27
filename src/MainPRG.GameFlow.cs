/*
 * Runs the in-game flow of a level and the data that feeds it. UpdateGamePhases advances
 * game_phase_counter once per call and runs whichever phase blocks match game_phase: intro, normal
 * play, the ninjutsu sequence, cutscene, exit walk, completion, failure or game over. During
 * GAME_CUTSCENE it calls UpdateCutScene, which picks a per-level handler by actual_world,
 * actual_stage and game_cut_scene. Those handlers act at fixed counter values and return false
 * once their timeline is over. The remaining methods read unlock and kimono-piece state from
 * saved_data_bytes, load per-level textures, map and music, and handle the pause menu and a few
 * menu helpers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Nuclex.Input;
using Steamworks;

namespace AkaneTheKunoichi
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class MainPRG : Microsoft.Xna.Framework.Game
    {
        //This is a special cutscene method and handles all cutscenes on game_phase_counter==1.
        //It returns false if on the actual level, that step counter isn't defined yet.
        
        //  World 2, Level 3, Kunai mines start
        private Boolean UpdateCutScene_2_3_2(bool isUpdatingCamera, long current_time)
        {
            // Entity slot 0 is used throughout as Akane, the player character moved by these
            // cutscenes.
            Entity e = entity[0];

            // On the camera pass this handler changes nothing and leaves the timeline to the
            // non-camera call.
            if (isUpdatingCamera) return true;

            // On the first cutscene frame Akane is frozen and placed at a fixed tile. Tile
            // coordinates are multiplied by map.tile_size (32 px), so tile column 95 becomes x =
            // 3040.
            if (game_phase_counter == 1)
            {
                e.set_status(ENTITY_STATUS_STANDING, current_time);

                e.vx = 0;
                e.vy = 0;

                e.x = 95 * map.tile_size;
                e.y = 17 * map.tile_size;

                e.isLeftFacing=false;
                
            }

            // The flash fades linearly from 1.0 at counter 0 to 0 at 200; for example, counter 50
            // gives (200 - 50) / 200 = 0.75.
            if (game_phase_counter < 200)
            {
                //flash to white out
                flash_request = ((200.0f - game_phase_counter) / 200.0f);
            }

            // For counters 251 to 350 the mask of a 3×3 tile block (columns 97–99, rows 14–16)
            // flips every 5 frames, which makes it blink.
            if (game_phase_counter > 250 && game_phase_counter <= 350)
            {
                // Integer division groups frames in fives: 251–254 give 50 (even, true) and
                // 255–259 give 51 (odd, false). At 350 the quotient is 70, so the last call passes
                // false, and that is the state the tiles are left in.
                Boolean isToBeDeleted = (game_phase_counter / 5) % 2 == 0;
                int i, j;
                int x = 97, y = 16;
                for (i = x; i <= x + 2; i++) for (j = y-2; j <= y+0; j++)
                    map.SetMaskAtPosition(i, j, 0, !isToBeDeleted);
            }

            // This test comes after the blink block, so the last blink update at 350 still runs
            // before the cutscene reports its end.
            if (game_phase_counter == 350)
            {
                //cut scene ends
                return false;
            }

            // Akane's mantle is still animated on every non-final cutscene frame, although her own
            // update is not run.
            UpdateAkaneMantleAll(current_time);
            return true;
        }
        
        //  World 3, Level 3, Monk level start cutscene
        private Boolean UpdateCutScene_3_3_2(bool isUpdatingCamera, long current_time)
        {
            Entity e = entity[0];

            if (isUpdatingCamera) return true;

            // Same opening as the world 2 cutscene: Akane is frozen and placed at tile (63, 53),
            // which is (2016, 1696) px with 32-px tiles.
            if (game_phase_counter == 1)
            {
                e.set_status(ENTITY_STATUS_STANDING, current_time);

                e.vx = 0;
                e.vy = 0;

                e.x = 63 * map.tile_size;
                e.y = 53 * map.tile_size;

                e.isLeftFacing = false;

            }

            if (game_phase_counter < 200)
            {
                //flash to white out
                flash_request = ((200.0f - game_phase_counter) / 200.0f);
            }

            // The blinking block here is a taller wall, columns 68–70 and rows 41–51. The same
            // five-frame parity rule means the last change at 350 passes false.
            if (game_phase_counter > 250 && game_phase_counter <= 350)
            {
                Boolean isToBeDeleted = (game_phase_counter / 5) % 2 == 0;
                int i, j;
                for (i = 68; i <= 70; i++) for (j = 41; j <= 51; j++)
                        map.SetMaskAtPosition(i, j, 0, !isToBeDeleted);
            }

            if (game_phase_counter == 350)
            {
                //cut scene ends
                return false;
            }

            UpdateAkaneMantleAll(current_time);
            return true;
        }
        
        //  World 4, Level 3, Sorceress level start cutscene
        private Boolean UpdateCutScene_4_3_2(bool isUpdatingCamera, long current_time)
        {
            Entity e = entity[0];

            if (isUpdatingCamera) return true;

            // Akane is placed at tile (97, 41), which is (3104, 1312) px, facing right.
            if (game_phase_counter == 1)
            {
                e.set_status(ENTITY_STATUS_STANDING, current_time);

                e.vx = 0;
                e.vy = 0;

                e.x = 97 * map.tile_size;
                e.y = 41 * map.tile_size;

                e.isLeftFacing = false;
            }

            if (game_phase_counter < 200)
            {
                //flash to white out
                flash_request = ((200.0f - game_phase_counter) / 200.0f);
            }

            // Here the blinking block is columns 100–102 and rows 15–40, a 3×26 tile strip that
            // ends with false at counter 350.
            if (game_phase_counter > 250 && game_phase_counter <= 350)
            {
                Boolean isToBeDeleted = (game_phase_counter / 5) % 2 == 0;
                int i, j;
                for (i = 100; i <= 102; i++) for (j = 15; j <= 40; j++)
                        map.SetMaskAtPosition(i, j, 0, !isToBeDeleted);
            }

            if (game_phase_counter == 350)
            {
                //cut scene ends
                return false;
            }

            UpdateAkaneMantleAll(current_time);
            return true;
        }

        //  World 5, Level 3, Boss final cutscene: Utilities

        private void UpdateCutScene_5_3_2_GenerateKimonoPieces(float x, float y, long current_time)
        {
            // Spawns one kimono piece with a random launch angle and speed. The angle is 30
            // degrees plus Cx.Rand(40). The speed is Cx.Rand(40) / 10 + 10.
            float theta;
            float cosine, sine;
            float modulus;

            theta = MathHelper.ToRadians(Cx.Rand(40) + 30);
            cosine = (float)Math.Cos(theta);
            // The sine is negated, so the piece always starts with a negative y velocity. For
            // example, Rand giving 10 yields 40° with cos ≈ 0.766 and sine ≈ -0.643. A second Rand
            // of 20 gives modulus 12, so velocity ≈ (9.19, -7.71).
            sine = -(float)Math.Sin(theta);
            modulus = Cx.Rand(40) / 10.0f + 10.0f;

            // The spawn point is offset 576 px left and 64 px up from the given position.
            GenerateEntityGeneric(ENTITY_TYPE_KIMONO_PIECE, -1, x - 576, y - 64, cosine * modulus, sine * modulus, id_kimono_piece, 24, 0, current_time);
        }

        private void UpdateCutScene_5_3_2_RemoveAllExtraEntities()
        {
            // Clears every entity slot whose type shares any bit with the mask 8698, by setting
            // its type to 0. Slots with other types are left alone.
            int j;
            for (j = 0; j < MAX_ENTITIES; j++)
                if ((entity[j].type & 8698) != 0)
                    entity[j].type = 0;
        }

        private void GenerateFloatingHearts(float x, float y, long current_time)
        {
            // Spawns a heart bonus with vy = -2 and plays the bonus sound for each heart.
            GenerateEntityGeneric(ENTITY_TYPE_BONUS, BONUS_HEART, x, y, 0, -2, id_heart, 0, 0, current_time);
            sound.PlaySoundFX(sound.SFX_BONUS_TAKEN);
        }

        private void UpdateHeartsAndKimonoPieces(long current_time)
        {
            // Only kimono pieces and bonuses get their per-type update during the final cutscene;
            // every other slot is only counted.
            int j;
            for (j = 0; j < MAX_ENTITIES; j++)
            {
                // status_counter is incremented for every slot, including slot 0 and empty slots,
                // before the type check.
                entity[j].status_counter++;

                switch(entity[j].type)
                {
                    case ENTITY_TYPE_KIMONO_PIECE: UpdateStaticEntity(j, current_time);
                        break;

                    case ENTITY_TYPE_BONUS: UpdateBonus(j, current_time);
                        break;

                    default: break;
                }
            }
        }

        //  World 5, Level 3, Boss final cutscene
        private Boolean UpdateCutScene_5_3_2(bool isUpdatingCamera, long current_time)
        {
            // Boss and Goro are looked up again on each call, so e_goro is found on later frames
            // once it has been spawned at counter 620.
            Entity e_boss = null;
            Entity e_goro = null;

            Entity e = entity[0];

            int i_boss = GetUniqueEntityId(ENTITY_TYPE_BOSS);
            if (i_boss >= 0) e_boss = entity[i_boss];

            int i_goro = GetUniqueEntityId(ENTITY_TYPE_GORO);
            if (i_goro >= 0) e_goro = entity[i_goro];

            Boolean isToBeDeleted;

            // Whether every kimono piece in the save is taken selects one of two endings further
            // down.
            Boolean allKimonoPiecesHaveBeenTaken = wasAllKimonoPiecesTaken();

            // On the camera pass, the camera follows the boss until counter 320. In the all-pieces
            // ending, after 1450 it sets Z to grow from 1 to 2 over 300 frames; for example,
            // counter 1600 gives min(1, 150 / 300) + 1 = 1.5.
            if (isUpdatingCamera)
            {
                if (game_phase_counter < 320)
                {
                    Update2dCamera_CutScene_vector.X = e_boss.x;
                    Update2dCamera_CutScene_vector.Y = e_boss.y;
                }

                if (allKimonoPiecesHaveBeenTaken && game_phase_counter > 1450)
                {
                    Update2dCamera_CutScene_vector.Z = Math.Min(1.0f, (game_phase_counter - 1450) / 300.0f) + 1;
                }

                return true;
            }

            // Completion is written to the save on the first frame, before any later step of the
            // cutscene.
            if (game_phase_counter == 1)
            {
                //Save that you completed the game
                SetLevelCompletedOnSave();
            }

            // Until counter 320 the boss keeps being updated, but only on odd counters, so it
            // moves at half rate. Its status_counter is incremented by hand because the normal
            // entity update is not running.
            if (game_phase_counter >= 1 && game_phase_counter < 320 && game_phase_counter % 2 != 0)
            {
                e_boss.status_counter++;
                UpdateBoss_5(i_boss, current_time);
            }

            // At 320 Akane is reset and placed at tile (38, 96). The boss slot is emptied and
            // extra entities are cleared before the flash begins.
            if (game_phase_counter == 320)
            {
                e.set_status(ENTITY_STATUS_STANDING, current_time);
                e.firing_start_time = -1;
                e.vx = 0;
                e.vy = 0;

                e.x = 38 * map.tile_size;
                e.y = 96 * map.tile_size;

                e.isLeftFacing = false;

                e_boss.type = ENTITY_TYPE_NULL;

                UpdateCutScene_5_3_2_RemoveAllExtraEntities();
            }

            // The flash starts at full strength at 320 and reaches zero at 520; for example,
            // counter 420 gives (520 - 420) / 200 = 0.5.
            if (game_phase_counter >= 320 && game_phase_counter < 520)
            {
                //flash to white out
                flash_request = ((520.0f - game_phase_counter) / 200.0f);
            }

            // The 14×7 tile block at columns 40–53 and rows 89–95 blinks for counters 551 to 620.
            // At 620, 620 / 5 = 124 is even, so the last call passes false.
            if (game_phase_counter > 550 && game_phase_counter <= 620)
            {
                isToBeDeleted = (game_phase_counter / 5) % 2 == 0;
                int i, j;
                for (i = 40; i <= 53; i++) for (j = 89; j <= 95; j++)
                        map.SetMaskAtPosition(i, j, 0, !isToBeDeleted);
            }

            // Goro is spawned 18 tiles (576 px) to the right of Akane, walking left at vx = -1,
            // with the block-the-path subtype.
            if (game_phase_counter == 620)
            {
                //Generate Goro
                i_goro = GenerateEnemyGeneric(ENTITY_TYPE_GORO, id_goro, e.x + 18 * map.tile_size, e.y, current_time, false);
                e_goro = entity[i_goro];
                e_goro.vx = -1;
                e_goro.vy = 0;
                e_goro.subtype = Entity.SUBTYPE_GORO_BLOCK_THE_PATH;
                e_goro.set_status(ENTITY_STATUS_WALKING, current_time);
            }
            
            // Goro is updated by hand for 160 frames, from 620 to 779, then stays where he
            // stopped.
            if (game_phase_counter >= 620 && game_phase_counter < 780)
            {
                e_goro.status_counter++;
                UpdateEnemyGeneric(i_goro, current_time);
            }

            // Akane starts walking right at vx = 2. UpdateCutScene_AkaneFallAndWalking moves her
            // for 150 frames, until 949.
            if (game_phase_counter == 800)
            {
                e.vx = 2;
                e.set_status(ENTITY_STATUS_WALKING, current_time);
            }
            
            if (game_phase_counter >= 800 && game_phase_counter < 950)
            {
                UpdateCutScene_AkaneFallAndWalking(current_time);
            }

            // At 950 she stops, and start_x records her resting x.
            if (game_phase_counter == 950)
            {
                e.vx = 0;
                e.start_x = e.x;
            }

            // Ending without every kimono piece: at 980 Akane's status is set to 256. At 1100 the
            // counter jumps to 5000, so the later steps of the timeline never run.
            if (!allKimonoPiecesHaveBeenTaken)
            {
                if (game_phase_counter == 980)
                {
                    e.set_status(256, current_time);
                }

                if (game_phase_counter == 1100)
                {
                    // Because the test at counter 5000 comes later in this same call,
                    // SetLevelCompleted runs on the same frame the counter is moved.
                    game_phase_counter = 5000;
                    //Achievement

                    SetTrophyWin(5, current_time);
                }
            }
            else
            {
                if (game_phase_counter == 1000)
                {
                    //Achievement
                    SetTrophyWin(5, current_time);
                }

                // In the all-pieces ending a kimono piece is thrown every 20 frames from 1000 to
                // 1300 inclusive, which is 16 pieces.
                if (game_phase_counter >= 1000 && game_phase_counter <= 1300 && 
                    game_phase_counter % 20 == 0)
                {
                    UpdateCutScene_5_3_2_GenerateKimonoPieces(e.x, e.y, current_time);
                }

                // A second, slower flash runs from full at 1420 to zero at 1720; for example,
                // counter 1570 gives (1720 - 1570) / 300 = 0.5.
                if (game_phase_counter >= 1420 && game_phase_counter < 1720)
                {
                    //flash to white out
                    flash_request = ((1720.0f - game_phase_counter) / 300.0f);
                }

                // At the start of that flash Akane's sprite switches to the kimono texture and the
                // thrown pieces are cleared. The pickup sound is triggered three times in a row.
                if (game_phase_counter == 1420)
                {
                    e.bob_id = id_akane_kimono;
                    UpdateCutScene_5_3_2_RemoveAllExtraEntities();
                    sound.PlaySoundFX(sound.SFX_KIMONO_PIECE_TAKEN);
                    sound.PlaySoundFX(sound.SFX_KIMONO_PIECE_TAKEN);
                    sound.PlaySoundFX(sound.SFX_KIMONO_PIECE_TAKEN);
                }

                // From 1700, every 50 frames a heart rises from 80 px above Goro (1700, 1750, …).
                // This needs Goro to exist in an entity slot, which the spawn at 620 provides.
                if (game_phase_counter >= 1700 && game_phase_counter % 50 == 0)
                {
                    GenerateFloatingHearts(e_goro.x, e_goro.y - 80, current_time);
                }

                // Akane walks right at vx = 1 for 80 frames, from 1800 to 1879.
                if (game_phase_counter == 1800)
                {
                    e.vx = 1;
                    e.set_status(ENTITY_STATUS_WALKING, current_time);
                }

                if (game_phase_counter >= 1800 && game_phase_counter < 1880)
                {
                    UpdateCutScene_AkaneFallAndWalking(current_time);
                }
                
                // From 1900 the hearts above Akane are offset by 25 frames (1925, 1975, …), so
                // they alternate with Goro's hearts.
                if (game_phase_counter >= 1900 && game_phase_counter % 50 == 25)
                {
                    GenerateFloatingHearts(e.x, e.y - 80, current_time);
                }

                // At 2300 this ending also jumps to 5000. The test below therefore calls
                // SetLevelCompleted on that same frame.
                if (game_phase_counter == 2300)
                {
                    game_phase_counter = 5000;
                    SetTrophyWin(6, current_time);//Trophy for all kimono pieces
                }
            }

            // Both endings meet here: counter 5000 switches the game phase to level completed.
            if (game_phase_counter == 5000)
            {
                SetLevelCompleted(current_time);
            }

            if (game_phase_counter == 5500)
            {
                //cut scene ends
                return false;
            }

            // Every non-camera call that has not ended runs the pieces-and-hearts update and the
            // mantle animation.
            UpdateHeartsAndKimonoPieces(current_time);
            UpdateAkaneMantleAll(current_time);
            return true;
        }

        //  World 5, Level 3, Boss final cutscene: GameflowManagement

        //This is a special cutscene method and handles all cutscenes on the current(worldMain, level) game_phase_counter==1, but also after
        //It returns false if on the actual level, that step counter isn't defined yet.
        private Boolean UpdateCutScene(bool isUpdatingCamera, long current_time)
        {
            // Starts true, so the caller keeps the cutscene going unless the chosen handler
            // reports its end.
            Boolean isMoreCutScene = true;

            //Code to draw curtains down during all level's cut scenes
            if (!isUpdatingCamera && game_phase_counter == 1) DrawCurtain_target = 1.0f;

            // Handler choice: world 1 has cutscenes on stage 0, stage 2 and three on stage 3.
            // Worlds 2 to 5 have two each, on stage 3 only, picked by game_cut_scene.
            if (actual_world == 1)
            {
                if (actual_stage == 0) isMoreCutScene = UpdateCutScene_1_0_1(isUpdatingCamera, current_time);
                if (actual_stage == 2) isMoreCutScene = UpdateCutScene_1_2_1(isUpdatingCamera, current_time);
                if (actual_stage == 3)
                {
                    if (game_cut_scene == 1) isMoreCutScene = UpdateCutScene_1_3_1(isUpdatingCamera, current_time);
                    if (game_cut_scene == 2) isMoreCutScene = UpdateCutScene_1_3_2(isUpdatingCamera, current_time);
                    if (game_cut_scene == 3) isMoreCutScene = UpdateCutScene_1_3_3(isUpdatingCamera, current_time);
                }
            }

            if (actual_world == 2 && actual_stage == 3)
            {
                if (game_cut_scene == 1) isMoreCutScene = UpdateCutScene_2_3_1(isUpdatingCamera, current_time);
                if (game_cut_scene == 2) isMoreCutScene = UpdateCutScene_2_3_2(isUpdatingCamera, current_time);
            }

            if (actual_world == 3 && actual_stage == 3)
            {
                if (game_cut_scene == 1) isMoreCutScene = UpdateCutScene_3_3_1(isUpdatingCamera, current_time);
                if (game_cut_scene == 2) isMoreCutScene = UpdateCutScene_3_3_2(isUpdatingCamera, current_time);
            }

            if (actual_world == 4 && actual_stage == 3)
            {
                if (game_cut_scene == 1) isMoreCutScene = UpdateCutScene_4_3_1(isUpdatingCamera, current_time);
                if (game_cut_scene == 2) isMoreCutScene = UpdateCutScene_4_3_2(isUpdatingCamera, current_time);
            }

            if (actual_world == 5 && actual_stage == 3)
            {
                if (game_cut_scene == 1) isMoreCutScene = UpdateCutScene_5_3_1(isUpdatingCamera, current_time);
                if (game_cut_scene == 2) isMoreCutScene = UpdateCutScene_5_3_2(isUpdatingCamera, current_time);
            }

            // When a handler reports its end, the curtain target is set back to 0 and music is
            // chosen for what follows.
            if (!isMoreCutScene)
            {
                //Code to draw curtains up during all level's intros
                DrawCurtain_target = 0.0f;

                // Boss music plays at full volume after boss cutscene 1 in any world, and after
                // cutscene 2 in world 1. Every other ending gets in-game music with its volume
                // target set to ingame_music_volume_max.
                if (actual_stage == 3 && (game_cut_scene == 1 || (game_cut_scene == 2 && actual_world == 1)))
                {
                    //special boss music starts after cut scene; all the other boss music starts after intro
                    sound.PlayMusic(sound.MUSIC_BOSS, true);
                    sound.SetVolumeMusic(1.0f);
                }
                else
                {
                    //normal game muusic starts after intro/cut scene
                    sound.PlayMusic(sound.MUSIC_INGAME, true);
                    sound.SetVolumeMusicTarget(ingame_music_volume_max);
                }
            }

            return isMoreCutScene;
        }

        /// <summary>
        /// Every monk hat and enemy kunai is removed.
        /// </summary>
        private void ResetEnemyShots()
        {
            //Update enemy shots
            for (int i = 0; i < MAX_ENTITIES; i++)
            {
                Entity ef = entity[i];
                if ((ef.type & (ENTITY_TYPE_MONK_HAT | ENTITY_TYPE_ENEMY_KUNAI)) != 0)
                {
                    ef.type = ENTITY_TYPE_NULL;
                    // A shot with an owner (father not -1) resets that owner's firing_start_time
                    // to -1 and sets isShotGenerated, so the owner is not left waiting on a shot
                    // that no longer exists.
                    if (ef.father != -1)
                    {
                        entity[ef.father].firing_start_time = -1;
                        entity[ef.father].isShotGenerated = true;
                    }
                }
            }
        }

        /// <summary>
        /// The phase is changed first, then completion is written to the save. The final boss level
        /// with every kimono piece plays the intro music; all other levels play the level-completed
        /// music. Music volume is set to 1.0 either way.
        /// </summary>
        private void SetLevelCompleted(long current_time)
        {
            SetGamePhase(GAME_LEVEL_COMPLETED, current_time);

            SetLevelCompletedOnSave();

            if (actual_stage == 3 && actual_world == 5 && wasAllKimonoPiecesTaken())
                sound.PlayMusic(sound.MUSIC_INTRO, false);
            else
            sound.PlayMusic(sound.MUSIC_LEVEL_COMPLETED, false);

            sound.SetVolumeMusic(1.0f);
        }

        /// <summary>
        /// Called when game is in GAME_IN_GAME status
        /// </summary>
        /// <param name="current_time"></param>
        private Boolean UpdateGamePhases(long current_time)
        {
            // Returns false when control should leave in-game play: after completion, after
            // failure, or at game over. It returns true otherwise.
            int delta;
            int end_of_anim;

            Entity e = entity[0];

            // The counter is incremented before any phase block, so the first frame after a phase
            // change sees a value one higher than it had after SetGamePhase.
            game_phase_counter++;

            // The phase blocks are checked one after another in the same call. A change made by
            // one block, such as intro to middle, lets the later block run on that same frame.
            if (game_phase == GAME_LEVEL_INTRO)
            {
                delta = (int)(current_time - game_phase_start_time);

                if (delta > LEVEL_INTRO_DELAY)
                {
                    SetGamePhase(GAME_LEVEL_MIDDLE, current_time);
                }
            }

            if (game_phase == GAME_LEVEL_MIDDLE)
            {

                // While the text shown in world 1, stage 3 is string 27 in upper case, its start
                // time is pinned 1000 behind current_time, so its elapsed time stays at 1000.
                if (actual_world == 1 && actual_stage == 3 && DrawInfoText_text == language.Item(27).ToUpper())
                    UpdateOverlayText_start_time = current_time - 1000;

                if (isActActivated(MainPRG.ACT_NINJUTSU, true))
                {
                    // A ninjutsu use costs one charge and only starts while Akane has hp left.
                    if (ninjutsu_num > 0 && e.hp > 0) //you must not be dying or dead
                    {
                        ninjutsu_num--;
                        // The side is Akane's facing, inverted when status bit 2048 is set.
                        DrawAkaneNinjutsu_isAkaneOnTheLeft = e.isLeftFacing ^ ((e.status & 2048) != 0);

                        //Control boundaries: Akane can't be looking at the border
                        if (e.x < 240)
                            DrawAkaneNinjutsu_isAkaneOnTheLeft = true;

                        // Near the map edges the side is forced. Within 240 px of the left edge it
                        // becomes left; beyond width - 240 it becomes right. For example, on a
                        // 3200-px map, x = 3000 is past 2960 and gives false.
                        if (e.x > map.WidthPixel() - 240)
                            DrawAkaneNinjutsu_isAkaneOnTheLeft = false;


                        SetGamePhase(GAME_NINJUTSU, current_time);
                    }
                }
            }

            if (game_phase == GAME_NINJUTSU)
            {
                // The ninjutsu sequence is timed two ways: by frame counter for the effects and by
                // elapsed time for its end.
                delta = (int)(current_time - game_phase_start_time);
                if (game_phase_counter == 40)
                {
                    sound.PlaySoundFX(sound.SFX_NINJUTSU);
                }
                // On frame 30 there is a full flash and 100 particles. Frames 31 to 49 add 5
                // particles each, 95 more, all 32 px above Akane.
                if (game_phase_counter >= 30 &&
                    game_phase_counter < 50)
                {
                    int n_new_particles;

                    if (game_phase_counter == 30)
                    {
                        flash_request = 1.0f;
                        n_new_particles = 100;
                    }
                    else n_new_particles = 5;
                    GenerateNinjutsuParticles(e.x, e.y - 32, n_new_particles, current_time);
                }
                
                if (game_phase_counter == 60)
                {
                    GenerateNinjutsu(current_time);
                }

                //runs NUNJUTSU's clock: see ninjutsu definition
                if (delta > NINJUTSU_DELAY)
                {
                    SetGamePhase(GAME_LEVEL_MIDDLE, current_time);
                    ResetEnemyShots();
                }
            }

            if (game_phase == GAME_CUTSCENE)
            {
                // When the cutscene ends, play normally goes back to the middle phase. Stage 0
                // instead advances to stage 1 and restarts through BeginGame, and returns straight
                // away so nothing else in this frame's update runs.
                if (!UpdateCutScene(false, current_time))
                {
                    if (actual_stage != 0)
                        SetGamePhase(GAME_LEVEL_MIDDLE, current_time);
                    else
                    {
                        actual_stage++;
                        BeginGame(current_time);
                        return true;
                    }
                }
            }

            // While exiting, Akane is moved only by her own vx, with no other physics. The two
            // stage trophies are checked on each of these frames.
            if (game_phase == MainPRG.GAME_LEVEL_EXITING)
            {
                if (flawless_stage) SetTrophyWin(2, current_time);
                if (kunai_less_stage) SetTrophyWin(3, current_time);

                e.x += e.vx;
                UpdateAkaneMantleAll(current_time);

                // The level completes once she is 40 px past the map's right edge.
                if (e.x > map.WidthPixel() + 40)
                {
                    SetLevelCompleted(current_time);
                }
            }

            if (game_phase == MainPRG.GAME_LEVEL_COMPLETED)
            {
                // delta is the time elapsed in this phase, in the units of current_time.
                delta = (int)(current_time - game_phase_start_time);

                // The final boss level holds the completion screen 10000 longer. Music fades over
                // the last 3000; for example, delta = end_of_anim - 1500 gives volume 0.5.
                end_of_anim = LEVEL_COMPLETED_DELAY + (actual_stage == 3 && actual_world == 5 ? 10000 : 0);
                if (delta > end_of_anim - 3000)
                {
                    sound.SetVolumeMusic(Math.Max(0, (end_of_anim - delta) / 3000.0f));
                }
                // After the delay, the next stage of the same world is chosen, or stage 1 of the
                // next world. At the last stage of the last world neither value changes. Returning
                // false hands control back to the caller.
                if (delta > end_of_anim)
                {
                    if (actual_stage < MAX_STAGES) actual_stage++;
                    else if (actual_world < MAX_WORLDS)
                    {
                        actual_world++;
                        actual_stage = 1;
                    }
                    return false;
                }
            }

            if (game_phase == GAME_LEVEL_FAILED)
            {
                delta = (int)(current_time - game_phase_start_time);

                if (delta > LEVEL_FAILED_DELAY)
                {
                    return false;
                }
            }

            if (game_phase == GAME_OVER)
            {
                return false;
            }

            // Full entity updates run only in the middle phase. Every other phase, including the
            // ninjutsu pause, advances only particles.
            if (game_phase == GAME_LEVEL_MIDDLE)
            {
                UpdateEntities(current_time);
            }
            else
            {
                UpdateEntities_Particles(current_time, true);
            }

            return true;
        }
        //  End: GameflowManagement

        //  SAVE/LOAD
        private Boolean isLevelUnlocked(int world, int stage)
        {
            // A level is unlocked when the save byte of the level before it is non-zero; world 1,
            // stage 1 is always open. In demo mode every world after 1 is locked.
            if (stage == LEVEL_1 && world == WORLD_1) return true;
            if (world > 1 && isDemoMode) return false;
            // Finds the previous level, wrapping to stage 3 of the previous world. For example,
            // world 2, stage 1 checks world 1, stage 3, which is index 1 × 8 + 2 = 10.
            if (stage > 1) stage--;
            else { world--; stage = 3; }
            return saved_data_bytes[world * 8 + (stage - 1)] != 0;
        }
        private Boolean wasKimonoPieceTaken(int world, int stage, int n_piece)
        {
            // Each level owns one save byte at world × 8 + (stage - 1). Its low four bits hold
            // piece flags, bit n for piece n; for example, 0x05 means pieces 0 and 2 are taken.
            byte this_saved_byte = (byte)(saved_data_bytes[world * 8 + (stage - 1)] & 0xF);//only half byte is right
            return (this_saved_byte >> n_piece & 1) != 0;
        }

        private Boolean wasAllKimonoPiecesTaken()
        {
            // Checks three pieces for every stage from 1 to MAX_STAGES in every world from 1 to
            // MAX_WORLDS, and returns false at the first piece missing.
            int i, j;
            for (j=1;j<=MAX_WORLDS;j++)
                for (i=1;i<=MAX_STAGES;i++)
                    for (int n_piece=0;n_piece<3;n_piece++)
                        if (!wasKimonoPieceTaken(j, i, n_piece )) return false;

            return true;
        }

        private void SetMusicStatus(bool isMusicOn)
        {
            // The setting is stored as 1 or 0 in its save byte and also applied to the sound
            // object right away.
            saved_data_bytes[SAVE_OFFSET_IS_MUSIC_ON] = (byte)(isMusicOn ? 1 : 0);
            sound.isPlayMusicAllowed = isMusicOn;
        }

        private void SetSfxStatus(bool isSfxOn)
        {
            saved_data_bytes[SAVE_OFFSET_IS_SFX_ON] = (byte)(isSfxOn ? 1 : 0);
            sound.isPlaySoundFXAllowed = isSfxOn;
        }
        //  END: SAVE/LOAD

        //  Begining of a game: utilities

        private void SetLevelParameters(long current_time)
        {
            // Resets per-level state. Time limit is 300 s. Boss stages (stage 3) get 0 ninjutsu
            // charges and others get 3. Kimono flags are copied from the save, and the HUD
            // animation timers are zeroed.
            level_max_time_sec = 300; //default

            ninjutsu_num = actual_stage == 3 ? 0 : 3;//Boss levels don't allow ninjutsus

            kunai_power_level = 1;//starts on 1 to enable stalactite level (4th world, stage number 3)

            for (int i = 0; i < isKimonoPieceTaken.Length; i++)
            {
                isKimonoPieceTaken[i] = wasKimonoPieceTaken(actual_world, actual_stage, i);
                DrawHUD_kimono_taken_start_time[i] = 0;
            }

            DrawHUD_time_pulse_start_time = 0;
            DrawHUD_ninjitsu_start_time = 0;

            // The camera is updated once right away, and Update2dCamera_s is then nudged by 0.001.
            Update2dCamera(current_time, false);
            Update2dCamera_s += 0.001f;
        }

        //  Begining of a game: Load

        private void LoadInfoBar()
        {
            Cx.LoadTexture(id_info_bar, "image/info_bar");
        }
        
        private void LoadMapBackground()
        {
            //There are 4 backdrops for world 5, 7 for others
            int num_backdrops = actual_world == 5 ? 4 : 7;
            // Backdrop textures use consecutive ids from id_map_background with 1-based file
            // names; for example, world 5 loads bk_5_1 to bk_5_4.
            for (int i = 0; i < num_backdrops; i++)
            {
                Cx.LoadTexture(id_map_background + i, "image/bk_" + actual_world + "_" + (i + 1));         
            }

        }

        private void LoadGameData_InitMapMask()
        {
            //Has masks for this map?
            map.SetMask(true);

            // After masks are turned on, two levels pass false for fixed 3×3 tile blocks. World 1,
            // stage 2 uses columns 49–51 and rows 103–105. World 3, stage 3 uses columns 40–42 and
            // rows 50–52.
            int i, j, x, y;

            if (actual_world == 1 && actual_stage == 2)
            {
                x = 50;
                y = 106;
                for (i = x - 1; i <= x + 1; i++)
                    for (j = y - 3; j <= y - 1; j++)
                        map.SetMaskAtPosition(i, j, 0, false);
            }

            if (actual_world == 3 && actual_stage == 3)
            {
                x = 41;
                y = 51;
                for (i = x - 1; i <= x + 1; i++)
                    for (j = y - 1; j <= y + 1; j++)
                        map.SetMaskAtPosition(i, j, 0, false);
            }
        }

        /// <summary>
        /// Loads everything a level needs. The map must be loaded before LoadGameData_InitMapMask,
        /// since that method writes into it.
        /// </summary>
        private void LoadGameData()
        {
            LoadInfoBar();

            //Characters
            Cx.LoadTexture(id_akane, "image/akane");
            Cx.LoadTexture(id_mantle, "image/mantle");
            //Enemies
            Cx.LoadTexture(id_kunai, "image/kunai");
            Cx.LoadTexture(id_manekineko, "image/manekineko");
            Cx.LoadTexture(id_heart, "image/heart");
            Cx.LoadTexture(id_hourglass, "image/hourglass");
            Cx.LoadTexture(id_num_font, "image/num_font");
            Cx.LoadTexture(id_kimono_piece, "image/kimono_piece");
            Cx.LoadTexture(id_smart_bomb, "image/smart_bomb");
            Cx.LoadTexture(id_pow, "image/pow");
            Cx.LoadTexture(id_enemy_walking_ninja, "image/enemy_walking_ninja");
            Cx.LoadTexture(id_enemy_shooting_ninja, "image/enemy_shooting_ninja");//level 1 ninja
            
            Cx.LoadTexture(id_enemy_kunai, "image/enemy_kunai");

            Cx.LoadTexture(id_enemy_monk, "image/enemy_monk");
            Cx.LoadTexture(id_enemy_monk_hat, "image/enemy_monk_hat");
            Cx.LoadTexture(id_enemy_dog, "image/enemy_dog");
            Cx.LoadTexture(id_enemy_stalactite, "image/enemy_stalactite");
            Cx.LoadTexture(id_enemy_spikes, "image/enemy_spikes");
            Cx.LoadTexture(id_enemy_kunai, "image/enemy_kunai");

            //Particles
            Cx.LoadTexture(id_particle_hit, "image/particle_hit");
            Cx.LoadTexture(id_particle_smoke, "image/particle_smoke");
            Cx.LoadTexture(id_particle_snow, "image/particle_snow");
            Cx.LoadTexture(id_particle_water, "image/particle_water");

            //Animated tiles
            Cx.LoadTexture(id_water, "image/water_1");
            Cx.LoadTexture(id_water + 1, "image/water_2");
            Cx.LoadTexture(id_lava, "image/lava");

            //Messages
            Cx.LoadTexture(id_level_completed, "image/level_completed");         
            Cx.LoadTexture(id_game_completed_good, "image/game_completed_good");
            Cx.LoadTexture(id_game_completed_bad, "image/game_completed_bad");
            Cx.LoadTexture(id_target_arrow, "image/target_arrow");
            Cx.LoadTexture(id_akane_kimono, "image/akane_kimono");
            Cx.LoadTexture(id_girl_kimono, "image/girl_kimono");
            Cx.LoadTexture(id_hiromi, "image/hiromi");
            Cx.LoadTexture(id_goro, "image/goro");
            Cx.LoadTexture(id_level_intro_backdrop, "image/level_intro_backdrop");

            //Grid for maps
            map = Content.Load<GameMap>("map/map" + actual_world + "-" + actual_stage);
            map.tile_size = 32; //pixel dpt
            map.Cx = Cx;

            map.main_prg = this;//needed for door animation
            map.id_tile=id_map_tile;
            // Only world 2 sets an animated background tile (54); every other world uses -1.
            map.anim_background_tile = actual_world == 2 ? 54 : -1;

            LoadGameData_InitMapMask();

            //Backdrop image
            Cx.LoadTexture(id_level_intro_world+actual_world-1,"image/level_intro_world_"+actual_world);
            
            //Tiles for maps
            Cx.LoadTexture(id_map_tile, "map/tile" + actual_world);
            if(actual_world==1 || actual_world==2) Cx.LoadTexture(id_object_background, "image/obj_" + actual_world + "a");

            LoadMapBackground();

            //Music
            sound.LoadMusic(sound.MUSIC_INGAME, "sound/music/ingame_"+actual_world);
            // Boss stages also load boss music. Worlds 1 to 4 load their own boss sprite; world 5
            // loads none here.
            if (actual_stage == 3)
            {
                sound.LoadMusic(sound.MUSIC_BOSS , "sound/music/boss");
                if (actual_world < 5)
                    Cx.LoadTexture(id_enemy_boss, "image/enemy_boss_" + actual_world);
            }

            // The in-game music volume ceiling is 0.7 in world 2 and 0.3 elsewhere. UpdateCutScene
            // later uses it as the music volume target.
            ingame_music_volume_max = actual_world == 2 ? 0.7f : 0.3f;
        }

        /// <summary>
        /// Loads the music and sound effects used outside any one level. Each is registered under
        /// its slot constant in sound.
        /// </summary>
        private void LoadSounds()
        {
            sound.LoadSoundFX(sound.SFX_MITAVAN, "sound/mitavan");
            sound.LoadMusic(sound.MUSIC_ATRACT, "sound/music/start");
            sound.LoadMusic(sound.MUSIC_LEVEL_COMPLETED, "sound/music/level_end");
            sound.LoadMusic(sound.MUSIC_INTRO, "sound/music/intro");

            //SFX DECLARATION
            sound.LoadSoundFX(sound.SFX_MENU_MOVE, "sound/fx/menu_move", 3);
            sound.LoadSoundFX(sound.SFX_MENU_ENTER, "sound/fx/menu_OK");
            sound.LoadSoundFX(sound.SFX_MENU_LOCKED, "sound/fx/menu_LOCKED", 3);
            sound.LoadSoundFX(sound.SFX_MENU_BACK, "sound/fx/menu_BACK");

            sound.LoadSoundFX(sound.SFX_LEVEL_COMPLETED, "sound/fx/levelend");

            sound.LoadSoundFX(sound.SFX_KIMONO_PIECE_TAKEN, "sound/fx/kimono_piece_taken");
            sound.LoadSoundFX(sound.SFX_MANEKINEKO_BROKEN, "sound/fx/manekineko_broken", 50);
            sound.LoadSoundFX(sound.SFX_SHURIKEN, "sound/fx/shuriken_launch", 10);

            sound.LoadSoundFX(sound.SFX_JUMP_GRAB, "sound/fx/wall_grabbing");

            sound.LoadSoundFX(sound.SFX_ENEMY_BOUNCE_A, "sound/fx/enemy_bounce_A", 4);
            sound.LoadSoundFX(sound.SFX_ENEMY_BOUNCE_B, "sound/fx/enemy_bounce_B", 4);

            sound.LoadSoundFX(sound.SFX_AKANE_JUMP, "sound/fx/akane_jump", 5);
            sound.LoadSoundFX(sound.SFX_AKANE_DIE, "sound/fx/akane_die");
            sound.LoadSoundFX(sound.SFX_AKANE_WOUND, "sound/fx/akane_wound", 3);
            sound.LoadSoundFX(sound.SFX_NINJUTSU, "sound/fx/ninjutsu");

            sound.LoadSoundFX(sound.SFX_AMBUSH, "sound/fx/ambush");
            sound.LoadSoundFX(sound.SFX_DOGS_BARKING, "sound/fx/dogs_barking",2);
            sound.LoadSoundFX(sound.SFX_BONUS_TAKEN, "sound/fx/bonus_taken",10);
            sound.LoadSoundFX(sound.SFX_KUNAI_HITTING, "sound/fx/kunai_hitting", 20);
            sound.LoadSoundFX(sound.SFX_GET_READY, "sound/vo/get_ready");
        }


        //  End: Begining of a game: utilities

        //  Initiators

        /// <summary>
        /// This is called when game content should be loaded.
        /// You should use this method to load your game content.
        /// </summary>
        protected override void LoadContent()
        {
            // World 1's backdrops are loaded here for the menus, which is why actual_world is set
            // to 1 before LoadMapBackground.
            //Info bar textures data
            LoadInfoBar();

            //Mitavan
            Cx.LoadTexture(id_mitavan_logo, "image/mitavan");

            //Menus
            Cx.LoadTexture(id_title, "image/title");
            // The intro backdrops for all five worlds are loaded into consecutive ids starting at
            // id_level_intro_world.
            Cx.LoadTexture(id_intro_bk_A, "image/intro_bk_A");
            Cx.LoadTexture(id_intro_bk_B, "image/intro_bk_B");
            Cx.LoadTexture(id_intro_bk_C, "image/intro_bk_C");
            Cx.LoadTexture(id_intro_akane, "image/intro_akane");
            Cx.LoadTexture(id_menu_border, "image/menu_border");
            Cx.LoadTexture(id_base_tile, "image/base_tile");
            Cx.LoadTexture(id_kimono_piece, "image/kimono_piece");
            Cx.LoadTexture(id_star, "image/star");
            Cx.LoadTexture(id_select_level_plate, "image/select_level_plate");

            for(int i=1;i<=5;i++)
                Cx.LoadTexture(id_level_intro_world + i-1, "image/level_intro_world_" + i);

            //XBOX Button supplies
            Cx.LoadTexture(id_button, "image/button_A");
            // The four face-button images use id_button to id_button + 3, in A, B, X, Y order.
            Cx.LoadTexture(id_button + 1, "image/button_B");
            Cx.LoadTexture(id_button + 2, "image/button_X");
            Cx.LoadTexture(id_button + 3, "image/button_Y");

            for (int i = 0; i < 4; i++) Cx.LoadTexture(id_trial_promo + i, "image/trial_promo_" + (i + 1));

            //Trophy related data
            Cx.LoadTexture(id_trophy_info_plate, "image/trophy_info_plate");
            Cx.LoadTexture(id_trophy_taken, "image/trophy_taken");
            Cx.LoadTexture(id_trophy_untaken, "image/trophy_untaken");

            actual_world = 1;
            LoadMapBackground();

            LoadSounds();

            // The menu starts in the load-save phase while the storage selector runs.
            SetMenuPhase(MENU_LOAD_SAVE);

            // The storage device is cleared before the selector opens.
            // StorageDevice.BeginShowSelector is asynchronous and passes the state object to
            // GetDeviceCallback when it completes.
            Cx.storage_device = null;
            Cx.storage_state_obj = "GetDevice for any player";
            StorageDevice.BeginShowSelector(GetDeviceCallback, Cx.storage_state_obj);
        }

        /// <summary>
        /// This is called when game should exit.
        /// </summary>
        protected override void UnloadContent()
        {
            // Any exception from RMS_UpdateSavedData during shutdown is caught and ignored, so
            // unloading still finishes.
            try
            {
                RMS_UpdateSavedData();
            }
            catch (Exception) { }
        }

        //  END: Initiators

        private Boolean MenuPause_Update(long current_time)
        {
            // Returns false only when the quit item is chosen; otherwise the pause menu stays
            // active.
            MenuMain_ProcessInput();

            if (isActActivated(MainPRG.ACT_FIRE, true))
            {
                sound.PlaySoundFX(sound.SFX_MENU_ENTER);
                // Confirm first closes the help screen if it is open. Otherwise the selected
                // item's language index decides the action: 3 resumes play and music, and 7 leaves
                // pause, clears the info text and returns false.
                if (DrawPause_ShowHelp) DrawPause_ShowHelp = false;
                else
                {
                    int i;
                    i = language.Index(menu_item[menu_item_selected]);

                    if (i == 3)
                    {
                        Cx.DeActivatePause();
                        sound.ResumeMusic();
                    }

                    if (i == 7) { Cx.DeActivatePause(); DrawInfoText_text = ""; return false; }
                }
            }

            if (isActActivated(MainPRG.ACT_BACK, true))
            {
                // Back also closes help first. If help is not open, it resumes play.
                if (DrawPause_ShowHelp) DrawPause_ShowHelp = false;
                else
                {
                    sound.PlaySoundFX(sound.SFX_MENU_ENTER);
                    Cx.DeActivatePause();
                    sound.ResumeMusic();
                }
            }
            return true;
        }

        private Boolean CheckPause()
        {
            //Update Pause Status
            if (Cx.Pause == true)
            {
                // The pause action toggles pause. Play also pauses by itself when the window stops
                // being active (the XNA Game.IsActive flag).
                if (isActActivated(MainPRG.ACT_PAUSE, true))
                {
                    Cx.DeActivatePause();
                    sound.ResumeMusic();
                }
            }
            else
            {
                if (isActActivated(MainPRG.ACT_PAUSE, true) || !IsActive)
                {
                    Cx.ActivatePause();
                    sound.PauseMusic();

                    // Each new pause starts with the first menu item selected.
                    menu_item_selected = 0;
                }
            }

            return Cx.Pause;
        }
        //  END: Update

        //  Menu code

        #region Trial promo functions
        //Shows promotiona for different world in screen
        private void MenuTrialPromo_Update(long current_time)
        {
            // Outside demo mode, or when buying is not allowed, this screen at once switches to
            // the main menu.
            if (!isDemoMode || !isPlayerAllowedToPurchaseContent())
            {
                MenuMain_SetItem();
                SetMenuPhase(MENU_MAIN);
            }

            //Update menu blending
            UpdateMenuBlend();

            //The player wants to exit
            if (menu_blend == MAX_MENU_BLEND && isActActivated(MainPRG.ACT_BACK, true) &&
                menu_phase_counter > 960)
            {
                Exit();
            }
        }
        #endregion
        //Info text for item not available in trial mode (with delay)
        private void SetNotAvailableInTrialInfoText(Boolean condition, long current_time)
        {
            // Shows the not-available message when the condition holds in demo mode. Otherwise it
            // clears the info text only when that text is this message in upper case, leaving
            // other messages alone.
            if (condition && isDemoMode)
            {
                SetInfoText(language.Item(16), current_time, OVERLAY_TEXT_DELAY, false);
            }
            else
            {
                if(DrawInfoText_text.CompareTo(language.Item(16).ToUpper()) == 0)
                    DrawInfoText_text = "";
            }
        }

        #region Trophies area functions
        private void MenuShowTrophies_SetItem(long current_time)
        {
            // Trophy labels come from every other language string starting at 66; for example,
            // trophy 3 uses string 72.
            for (int i = 0; i < MAX_TROPHIES; i++) menu_item[i] = language.Item(66 + i*2);
            menu_n_item = MAX_TROPHIES;
        }
        #endregion
        //Control binding section: this is where you SET the menu items on the screen
        private void MenuControls_SetItem()
        {
            // The 13 control items use language strings 40 to 52.
            menu_n_item = 13;//pause mode - control set definition
                
            for (int i = 0; i < menu_n_item; i++)   //item from 0 to 12, are control binding configuration
                menu_item[i] = language.Item(40 + i);

            //Reset binding process
            MenuControls_Update_isChangingBindingcounter = 0;
            MenuControls_Update_isSelectingKeyboard = true;
            MenuControls_Update_isChangingAllowed = false;

            //Copy current control map from MAIN ENGINE to MENU
            CopyControlsFromTo(ref control_map_joystick, ref control_map_keyboard,
                    ref temp_control_map_joystick, ref temp_control_map_keyboard);
        }

        private int FillAvailableResolutions_FindIndexForRes(int w, int h)
        {
            int i;

            // Linear search over the filled entries; returns -1 when no entry matches both width
            // and height.
            for (i = 0; i < MenuGraphics_NumResAvailable; i++)
            {
                if (w == MenuGraphics_ResAvailableWidth[i] &&
                    h == MenuGraphics_ResAvailableHeight[i]) return i;
            }

            return -1;
        }

        private void FillAvailableResolutions_InsertResInArray(int w, int h)
        {
            int i = FillAvailableResolutions_FindIndexForRes(w, h);

            // Duplicates are skipped, and new sizes are appended at index
            // MenuGraphics_NumResAvailable, which then grows by one.
            if (i >= 0) return;//already on array
            
            MenuGraphics_ResAvailableWidth[MenuGraphics_NumResAvailable] = w;
            MenuGraphics_ResAvailableHeight[MenuGraphics_NumResAvailable] = h;
            MenuGraphics_NumResAvailable++;
        }
    }
}
