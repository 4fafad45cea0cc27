using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Nuclex.Input;
using System;
using Steamworks;

namespace AkaneTheKunoichi {
	public partial class MainPRG : Microsoft.Xna.Framework.Game {
		void RMS_DeleteSavedData() {
			// if we don't have any storage device connected (or it has been removed) then we warn the user and exit from this function
			if (Cx.storage_device == null || !Cx.storage_device.IsConnected) {
				SetInfoText(language.Item(13), Cx.CurrentTime(), 2000, true);
				return;
			}
			// connect to storage system
			IAsyncResult result = Cx.storage_device.BeginOpenContainer(RMS_StoreName, null, null);
			// Blocks until the storage container has been opened.
			result.AsyncWaitHandle.WaitOne();
			StorageContainer container = Cx.storage_device.EndOpenContainer(result);
			// delete savegame
			string filename = "data.sav";
			if (container.FileExists(filename)) {
				container.DeleteFile(filename);
			}
			// close connection and dispose of resources
			container.Dispose();
		}
		bool isTrophyWon(int idx) {
			// Trophy idx is stored at saved_data_bytes[idx + 1].
			if (saved_data_bytes[idx + 1] == 0) {
				return false;
			} else {
				return true;
			}
		}
		void SetTrophyWin(int idx, long current_time) {
			// always send the achievement to Steam, even if it was already won before
			steamwrapper.SetAchievementByID(idx);
			// nothing else to do if the trophy was already won
			if (isTrophyWon(idx) == true) {
				return;
			}
			// the trophy was not won, so set it and display an animation to inform the player
			saved_data_bytes[idx + 1] = 1;
			// Setting these starts the trophy animation for this index.
			DrawTrophy_start_time = current_time;
			DrawTrophy_n = idx;
		}
		bool isSolidTile(int tile_n) {
			// manekineko tiles are always solid
			if (isManekinekoTile(tile_n) == true) {
				return true;
			}
			// indentify solid tiles in world1
			if (actual_world == 1) {
				return (
				tile_n == 1 || tile_n == 2 || tile_n == 4 || tile_n == 8 || tile_n == 14 || tile_n == 15 || tile_n == 16);
			}
			// indentify solid tiles in world2
			if (actual_world == 2) {
				return (
				tile_n == 4 || tile_n == 17 ||
				tile_n == 18 || tile_n == 19 ||
				tile_n == 25 ||
				tile_n == 26 || tile_n == 27 || tile_n == 35 ||
				tile_n == 36 || tile_n == 37 || tile_n == 38 || tile_n == 45 ||
				tile_n == 46 || tile_n == 47);
			}
			// indentify solid tiles in world3
			if (actual_world == 3) {
				return (
				tile_n == 4 || tile_n == 17 ||
				tile_n == 18 || tile_n == 19);
			}
			// indentify solid tiles in world4
			if (actual_world == 4) {
				return (
				tile_n == 1 || tile_n == 2 || tile_n == 4 || tile_n == 6 || tile_n == 7 || tile_n == 8 || tile_n == 9);
			}
			// indentify solid tiles in any other world
			return (
				tile_n == 4 || tile_n == 6 ||
				tile_n == 7 || tile_n == 8 || tile_n == 9 ||
				tile_n == 17 || tile_n == 18 ||
				tile_n == 27 || tile_n == 28);
		}
		bool isEntityFalling_isTileNotSolid(float x, float y, bool ignore_manekineko) {
			// returns true if the tile at position (x y) is not solid
			int	tile_n = map.GetTileAtPositionPixel((int)x, (int)y);
			if (isManekinekoTile(tile_n) == true) {
				// special case: for the Boss entities manekineko are NOT considered solid tiles
				if (ignore_manekineko == true) {
					// Boss entities pass through manekineko tiles.
					return true;
				}
			}
			return !isSolidTile(tile_n);
		}
		bool isEntityFalling(ref Entity e, int offset_y) {
			int t_x, t_y1, cbox_x1b, cbox_x2b;
			bool falling = true;
			t_y1 =	e.cbox_y2 + offset_y;
			cbox_x1b = e.cbox_x1 / 2;
			cbox_x2b = e.cbox_x2 / 2;
			// Only the middle half of the box width is probed, stepping half a tile. With cbox
			// -14..+14 and a step of 16, samples fall at -7 and then +7 from the final check.
			// tile_size must be at least 2 or the step is zero and the loop never ends.
			for (t_x = cbox_x1b; t_x < cbox_x2b; t_x += map.tile_size / 2) {
				falling &= isEntityFalling_isTileNotSolid(t_x + e.x, t_y1 + e.y, e.type == ENTITY_TYPE_BOSS);
			}
			// The right end is always sampled, because the step can jump past it. The entity falls
			// only if every sample is non-solid.
			falling &= isEntityFalling_isTileNotSolid(cbox_x2b + e.x, t_y1 + e.y, e.type == ENTITY_TYPE_BOSS);
			return falling;
		}
		bool isEntityAgainstRoof(ref Entity e) {
			int t_x, t_y1, cbox_x1b, cbox_x2b;
			bool against_roof = false;
			t_y1 =	e.cbox_y1;
			cbox_x1b = e.cbox_x1 / 2;
			cbox_x2b = e.cbox_x2 / 2;
			for (t_x = cbox_x1b; t_x < cbox_x2b; t_x += map.tile_size / 2) {
				against_roof |= isSolidTile(map.GetTileAtPositionPixel((int)(t_x + e.x), (int)(t_y1 + e.y)));
			}
			against_roof |= isSolidTile(map.GetTileAtPositionPixel((int)(cbox_x2b + e.x), (int)(t_y1 + e.y)));
			return against_roof;
		}
		bool isEntityAgainstWall(ref Entity e, bool isCheckingLeftSide, ref int tile_x, ref int tile_y) {
			// only check half way among the height of the entity
			int t_x, t_y, cbox_y1b, cbox_y2b;
			// Only the middle half of the box height is probed: for cbox_y1 = -60 and cbox_y2 = 0
			// the rows run from -45 to -15.
			cbox_y1b = (e.cbox_y1 * 3 + e.cbox_y2) / 4;
			cbox_y2b = (e.cbox_y1 + e.cbox_y2 * 3) / 4;

			t_x = (int)((isCheckingLeftSide == true ? e.cbox_x1 : e.cbox_x2) + e.x) / map.tile_size;
			// Columns outside the map never count as a wall. tile_x and tile_y are written only
			// when a wall is found.
			if (t_x < 0 || t_x >= map.Width()) {
				return false;
			}
			for (t_y = cbox_y1b; t_y < cbox_y2b; t_y += map.tile_size / 2) {
				int t_y2 = (int)(t_y + e.y) / map.tile_size;
				if (isSolidTile(map.GetTileAtPosition(t_x, t_y2))) {
					tile_x = t_x;
					tile_y = t_y2;
					return true;
				}
			}
			t_y = (int)(cbox_y2b + e.y) / map.tile_size;
			if (isSolidTile(map.GetTileAtPosition(t_x, t_y))) {
				tile_x = t_x;
				tile_y = t_y;
				return true;
			}
			return false;
		}
		bool isEntityAgainstWall(ref Entity e, bool isCheckingLeftSide) {
			int not_needed1 = 0;
			int not_needed2 = 0;
			return isEntityAgainstWall(ref e, isCheckingLeftSide, ref not_needed1, ref not_needed2);
		}
		bool isEntityClimbing(ref Entity e) {
			int t_x, t_y1, t_y2, cbox_x, cbox_y1b, cbox_y2b;
			bool climbing = true;
			// Probes half a box width beyond the facing side: cbox_x1 = -14 gives -21. Climbing
			// needs every sample to be solid.
			cbox_x =	(e.isLeftFacing == true ? e.cbox_x1 : e.cbox_x2) * 3 / 2;
			cbox_y1b = (e.cbox_y1 * 3 + e.cbox_y2) / 4;
			cbox_y2b = (e.cbox_y1 + e.cbox_y2 * 3) / 4;
			for (t_y1 = cbox_y1b; t_y1 < cbox_y2b; t_y1 += map.tile_size / 2) {
				climbing &= isSolidTile(map.GetTileAtPositionPixel((int)(cbox_x + e.x), (int)(t_y1 + e.y)));
			}
			climbing &= isSolidTile(map.GetTileAtPositionPixel((int)(cbox_x + e.x), (int)(cbox_y2b + e.y)));
			return climbing;
		}
		int FindFirstFreeEntity() {
			int n;
			int first_free_entity = -1;
			// find first free slot
			for (n = 0; n < MAX_ENTITIES && first_free_entity < 0; n++) {
				if (entity[n].type == 0) {
					first_free_entity = n;
				}
			}
			return first_free_entity;
		}
		void GenerateAkaneKunai(long current_time) {
			int damage;
			float kunai_x, kunai_y, kunai_vx;
			Entity player = entity[0];
			bool isFiringLeft = player.isLeftFacing;

			if (player.status == 2048) {
				// In the wall slide status the stick chooses the side. Facing left fires left
				// unless the stick is pushed right past 0.1, and facing right fires left only when
				// pushed left past 0.1.
				isFiringLeft = (player.isLeftFacing == true && joy_x < 0.1f) || (player.isLeftFacing == false && joy_x < -0.1f);
			}

			kunai_x = player.x + (isFiringLeft == true ? -8 : 8);
			kunai_y = player.y - (player.status == 256 ? 6 : 28);
			kunai_vx = isFiringLeft == true ? -10.0f : 10.0f;
			damage = 2;
			GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, 0, damage, current_time);
			// Power level 1 throws one kunai, level 2 throws three and level 3 throws five, each
			// with its own spread value.
			if (kunai_power_level == 2) {
				GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, -3, damage, current_time);
				GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, +3, damage, current_time);
			}
			if (kunai_power_level == 3) {
				GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, -2, damage, current_time);
				GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, -4, damage, current_time);
				GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, +2, damage, current_time);
				GenerateAkaneKunai_Single(kunai_x, kunai_y, kunai_vx, +4, damage, current_time);
			}
			sound.PlaySoundFX(id_shuriken_launch_sound, false);
		}

		void GenerateEnemyMonkHat(float x, float y, float vx, float vy, int status, int father, long current_time) {
			int n = FindFirstFreeEntity();
			// do not generate anything if reached the end
			if (n < 0) {
				return;
			}
			// generate an Hat thrown by the Monk
			Entity e = entity[n];
			e.isLeftFacing = (vx < 0);
			e.init(ENTITY_TYPE_MONK_HAT, x, y, vx, vy, id_enemy_monk_hat, 0, 1, father);
			e.set_cbox(-16, -16, 16, +0);
			e.set_status(status, current_time);
		}

		int GenerateEntityGeneric(int type, int subtype, float x, float y, float vx, float vy, int bob_id, int cbox_radius, int damage, long current_time) {
			int n = FindFirstFreeEntity();
			if (n < 0) {
				return n;
			}
			Entity e = entity[n];
			e.isLeftFacing = vx < 0;
			e.init(type, x, y, vx, vy, bob_id, 0, damage, -1);
			e.subtype = subtype;
			// The collision box is a square of side 2 * cbox_radius centred on the position.
			e.set_cbox(-cbox_radius, -cbox_radius, cbox_radius, cbox_radius);
			e.set_status(64, current_time);
			return n;
		}
		void GenerateEnemyKunai(float x, float y, float vx, float vy, long current_time) {
			GenerateEntityGeneric(ENTITY_TYPE_ENEMY_KUNAI, 0, x, y, vx, vy, id_enemy_kunai, 8, 1, current_time);
		}
		int GenerateEnemyGeneric(int type, int bob_id, float x, float y, long current_time, bool isAppearing) {
			int n = FindFirstFreeEntity();
			if (n < 0) {
				return -1;
			}
			Entity e1 = entity[0];
			Entity e = entity[n];
			// The enemy faces the player and walks toward it at speed 1.
			e.isLeftFacing = e1.x < x;
			e.init(type, x, y, (e.isLeftFacing == true ? -1.0f : 1.0f), 0, bob_id, 5, 1, -1);
			e.set_cbox(-14, -60, +14, 0);
			if (isAppearing == true) {
				e.set_status(32, current_time);
				GenerateSmokeParticles(x, y, 10, current_time);
			} else {
				e.set_status(64, current_time);
			}
			return n;
		}
		void GenerateMovingPlatformXY(float start_x_tile, float start_y_tile, float end_x_tile, float end_y_tile, long current_time) {
			int n;
			int tile_size = map.tile_size;
			n = FindFirstFreeEntity();
			if (n < 0) {
				return;
			}
			Entity e = entity[n];
			e.isLeftFacing = true;
			// Moving on both axes still gives the X platform type. Speed is the sign of the
			// distance, so one pixel per frame: tiles 3 to 7 give vx 1.
			e.init(end_x_tile != start_x_tile ? ENTITY_TYPE_MOVING_PLATFORM_X : ENTITY_TYPE_MOVING_PLATFORM_Y, start_x_tile * tile_size, start_y_tile * tile_size, Math.Sign(end_x_tile - start_x_tile), Math.Sign(end_y_tile - start_y_tile), id_map_tile, 0, 0, -1);
			e.end_x = end_x_tile * tile_size;
			e.end_y = end_y_tile * tile_size;
			e.set_cbox(-map.tile_size, +0, +map.tile_size, +map.tile_size);
			e.set_status(64, current_time);
		}
		void GenerateMovingPlatformFallingOrTriggered(bool isFallingPlatform, float x_tile, float y_tile, long current_time) {
			int n;
			int tile_size = map.tile_size;
			// find first free slot
			n = FindFirstFreeEntity();
			// do not generate anything if reached the end
			if (n < 0) {
				return;
			}
			// generate a Moving Platform that is either falling or triggered
			Entity e = entity[n];
			e.isLeftFacing = true;
			e.init(isFallingPlatform == true ? ENTITY_TYPE_MOVING_PLATFORM_FALLING : ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED, x_tile * tile_size, y_tile * tile_size, 0, 0, id_map_tile, 0, 0, -1);
			// end_y is the map bottom in pixels.
			e.end_y = map.HeightPixel();
			e.set_cbox(-map.tile_size, +0, +map.tile_size, +map.tile_size);
			e.set_status(16, current_time);
		}
		void SetCutScene(int cut_scene, long current_time) {
			SetGamePhase(GAME_CUTSCENE, current_time);
			game_cut_scene = cut_scene;
			// softly stop music
			sound.SetVolumeMusicTarget(0);
		}
		void ActivateTrigger(ref Entity trigger, long current_time) {
			switch (trigger.subtype) {
				case 1:	// generate two enemies:
				case 2:
				case 3:
					{
						// generating two enemies at both sides of the trigger
						int type_generation, id_picture;
						// Subtype 1, 2 and 3 map to enemy types 16, 32 and 64. Subtypes 1 and 2
						// pick consecutive walking ninja pictures, and subtypes 4 to 7 do nothing.
						type_generation = 16 << (trigger.subtype - 1);
						id_picture = (trigger.subtype == 3) ? id_enemy_monk : id_enemy_walking_ninja + trigger.subtype - 1;
						GenerateEnemyGeneric(type_generation, id_picture, trigger.x + 160, trigger.y + 32, current_time, true);
						GenerateEnemyGeneric(type_generation, id_picture, trigger.x - 160, trigger.y + 32, current_time, true);
						sound.PlaySoundFX(id_ambush_sound);
					}
					break;
				default:	// triggers after the 7th start the cut scenes
					if (trigger.subtype > 7) {
						// Subtype 8 starts cut scene 1, subtype 9 cut scene 2, and so on.
						SetCutScene(trigger.subtype - 7, current_time);
					}
					break;
			}
		}

		void UpdateWaterDriftX(ref Entity e) {
			// no drifting in this status
			if ((e.status & 128) != 0) {
				return;
			}
			// Drift is cleared before the status check so a stale current stops acting, but the
			// early return above keeps the previous drift.
			e.drift_vx = 0;
			// only drift in the statuses that allow it
			if ((e.status & 336) == 0) {
				return;
			}
			// drift in water (to the left or to the right)
			Entity e2;
			int n;
			for (n = 0; n < MAX_ENTITIES; n++) {
				e2 = entity[n];
				// When several water areas overlap, the last one in the entity list decides the
				// drift.
				if (e2.type == ENTITY_TYPE_WATER && Entity.areColliding(ref e, ref e2) == true) {
					switch(e2.subtype) {
					case 4:
					case 5:
						// current toward the left
						e.drift_vx = -2;
						break;
					case 6:
					case 7:
						// current toward the right
						e.drift_vx = +2;
						break;
					default:
						break;
					}
				}
			}
		}
		void UpdateAkane_GenerateSplashes(ref Entity e, long current_time) {
			Entity e2;
			int n;
			// The bottom of the box is saved so it can be restored after the temporary shrink
			// below. Every exit from this method must restore it.
			int bck_cbox_y2 = e.cbox_y2;
			// partial box where to check on water: only the upper pixels
			e.set_cbox(e.cbox_x1, e.cbox_y1, e.cbox_x2, e.cbox_y1 + 2);
			for (n = 0; n < MAX_ENTITIES; n++) {
				e2 = entity[n];
				if (e2.type == ENTITY_TYPE_WATER && Entity.areColliding(ref e, ref e2) == true) {
					int subtype = e2.subtype;
					// splashes are only generated by this kind of water
					if (subtype == 0) {
						GenerateWaterParticles(e.x, e.y + e.cbox_y1 + 16, 1, 1, current_time);
					}
				}
			}
			// restore previous search area
			e.set_cbox(e.cbox_x1, e.cbox_y1, e.cbox_x2, bck_cbox_y2);
		}
		float UpdateAkane_GetInertiaFactor(ref Entity e, long current_time) {
			// default inertia, when not in snow
			if (actual_world != 4) {
				return 0.2f;
			}
			// snow has a lower inertia than ground
			int tile_n = map.GetTileAtPositionPixel((int)e.x, (int)e.y);
			if (tile_n == 1 || tile_n == 2 || tile_n == 6) {
				if (Math.Abs(e.vx) > 0.8f) {
					GenerateSnowParticles(e.x + (e.isLeftFacing == true ? 12f : -12f), e.y, e.vx, 1, current_time);
				}
				// At vx 4, braking by 0.2 per frame stops in about 19 frames. At 0.03 on snow
				// tiles it takes about 127.
				return 0.03f;
			} else {
				return 0.2f;
			}
		}
		bool isEntityOnMovingPlatform(ref Entity e) {
			// moving platforms (horizontal or vertical)
			int n;
			Entity e2;
			for (n = 0; n < MAX_ENTITIES; n++) {
				e2 = entity[n];
				// Counts as on a platform only if the feet are no more than half a tile below its
				// top.
				if ((e2.type & ENTITY_TYPE_MOVING_PLATFORM) != 0 && e.y <= e2.y + map.tile_size / 2 && Entity.areColliding(ref e, ref e2) == true) {
					return true;
				}
			}
			return false;
		}

		void UpdateAkane(long current_time) {
			Entity e, e2;
			int n;
			bool hasAkaneLost = false;
			// if doing the cut scene where Akane lands on the ground, very special code!
			if (game_phase == GAME_CUTSCENE) {
				// Phase 3 hands control to the cut scene code set up by SetCutScene.
				UpdateCutScene_AkaneFallAndWalking(current_time);
				return;
			}

			// change selected ninjutsu?
			if (isActActivated(ACT_NEXT_NINJUTSU, true) == true) {
				ninjutsu_selected = (ninjutsu_selected + 1) % 3;
				sound.PlaySoundFX(id_menu_move_sound);
			}
			if (isActActivated(ACT_PREV_NINJUTSU, true) == true) {
				// Adding 2 modulo 3 steps back by one without going negative: 0 becomes 2.
				ninjutsu_selected = (ninjutsu_selected + 2) % 3;
				sound.PlaySoundFX(id_menu_move_sound);
			}

			// get entity handling player's character
			e = entity[0];
			// first of all manage directions left/right: idle, walking, running
			if (Math.Abs(joy_x) > 0.1f && (e.status & 15104) == 0) {
				if ((e.status & 1152) == 0) {
					e.set_status(64, current_time);
				}
				// Accelerates only while below the stick target speed: joy_x 0.5 aims at vx 2.
				if ((e.vx >= 0 && e.vx < joy_x * 4) || (e.vx <= 0 && e.vx > joy_x * 4)) {
					// accellerate to velocity 4
					e.vx += Math.Sign(joy_x) * (Math.Abs(e.vx) < 1 ? +0.5f : 0.3f);
				}
				e.isLeftFacing = joy_x < 0;
			}
			// brake on x axe, unless in a status that keeps its own velocity
			if ((e.status & 12288) == 0) {
				// brake by applying the inertia factor in the opposite direction
				e.vx -= Math.Sign(e.vx) * UpdateAkane_GetInertiaFactor(ref e, current_time);
				// water drifting? it may counter or slow down inertia braking
				UpdateWaterDriftX(ref e);
				// stop completely when slow enough
				if (Math.Abs(e.vx) < 0.2f) {
					e.vx = 0;
				}
			}
			// manage left/right movement
			if (e.vx + e.drift_vx != 0) {
				// move character according to its own velocity
				e.x += e.vx + e.drift_vx;
				// detect any wall in the way
				if (
					isEntityAgainstWall(ref e, e.vx + e.drift_vx < 0) == true
				) {
					// if moving against a wall we should not let him overlap with it
					while (isEntityAgainstWall(ref e, e.vx + e.drift_vx < 0)) {
						e.x -= Math.Sign(e.vx + e.drift_vx);
					}
					// Undoing the last backing step leaves the box on the first pixel that still
					// tests against the wall, so the wall slide check below still sees contact.
					e.x += Math.Sign(e.vx + e.drift_vx);
					// set velocity to zero
					e.vx = 0;
					if ((e.status & 13440) == 0) {
						e.set_status(16, current_time);
					}
					// falling down against a wall: start sliding along it
					if ((e.status & 1024) != 0 && e.vy > 0 && isEntityFalling(ref e, 0) == true) {
						e.set_status(2048, current_time);
						sound.PlaySoundFX(id_wall_grabbing_sound);
						// discard any pending jump command
						isActActivated(ACT_JUMP, true);
					}
				}
			}
			// when standing still, remember the position
			if (e.vx == 0 && Math.Abs(joy_x) < 0.1f && (e.status & 8272) != 0) {
				e.start_x = e.x;
				if ((e.status & 64) != 0) {
					e.set_status(16, current_time);
				}
			}
			// if falling
			if (isEntityFalling(ref e, 0) == true && (e.status & 128) == 0) {
				if (e.status == 2048 && isEntityClimbing(ref e)) {
					// slide down the wall: faster when pushing down
					if (joy_y < -0.4f) {
						e.vy += GRAVITY;
						if (e.vy > 3 * 2) {
							e.vy = 3 * 2;
						}
					} else {
						e.vy += 0.03f;
						if (e.vy > 0.5f) {
							e.vy = 0.5f;
						}
					}
					e.y += e.vy;
				} else {
					e.vy += GRAVITY;
					if (e.vy > MAX_GRAVITY) {
						e.vy = MAX_GRAVITY;
					}
					e.y += e.vy;
					// if above a moving platform, do not add the 'falling' (else bumping would not be detected)
					if (isEntityOnMovingPlatform(ref e) == false) {
						if ((e.status & 13312) == 0) {
							e.set_status(1024, current_time);
						}
					}
				}
			} else {
				// not falling anymore, but hitting the ground?
				if ((e.status & 11264) != 0) {
					// Smoke only on landings made at full falling speed.
					if (e.status == 1024 && e.vy == MAX_GRAVITY) {
						GenerateSmokeParticles(e.x, e.y, 10, current_time);
					}
					// remove falling status and reset vertical speed
					e.vy = 0;
					if ((e.status & 8192) == 0) {
						e.set_status(16, current_time);
					}
				}
			}

			// keep the character exactly over the ground
			if ((e.status & 15488) == 0) {
				// Raises the entity until its feet leave the ground, then steps back one pixel so
				// it rests on the top solid row.
				while (isEntityFalling(ref e, 0) == false) {
					e.y--;
				}
				e.y++;
			}
			// manage enemies and enemy attacks: detect collision between Akane and enemies
			for (n = 0; n < MAX_ENTITIES; n++) {
				e2 = entity[n];
				// Skips free slots and every type with any of its lowest three bits set.
				if (e2.type != 0 && (e2.type & 7) == 0 && Entity.areColliding(ref e, ref e2) == true) {
					// enemy or enemy attack damages Akane
					if (e2.damage > 0 &&
						(e2.status != 8192) &&
						e.flickering_counter == 0 &&
						(e.status & 12288)==0
						) {
						// take damage to life
						e.hp -= e2.damage;
						flawless_stage = false;
						// Akane is pushed back
						e.set_status(ENTITY_STATUS_HIT, current_time);
						e.vy = -4;
						e.isLeftFacing = e.x > e2.x;
						// Knock-back sends Akane 3 pixels per frame away from the enemy.
						e.vx = (e.isLeftFacing == true ? +1 : -1) * 3;
						// enemy kunai is destroyed
						if (e2.type == ENTITY_TYPE_ENEMY_KUNAI) {
							e2.type = 0;
						}
						// degrade kunai power level by one if attacked
						if (kunai_power_level > 1) {
							kunai_power_level--;
						}

						sound.PlaySoundFX(id_akane_wound_sound);
					}
					// manage contact with kimono's pieces
					if ((e2.type & ENTITY_TYPE_KIMONO_PIECE) != 0 && (e2.subtype >= 0)) {
						sound.PlaySoundFX(id_kimono_piece_taken_sound);
						if (isKimonoPieceTaken[e2.subtype] == false) {
							DrawHUD_kimono_taken_start_time[e2.subtype] = current_time;
							isKimonoPieceTaken[e2.subtype] = true;
						}
						e2.type = 0;

						// trophy?
						SetTrophyWin(1, current_time);
					}
					// manage bonuses
					if ((e2.type & ENTITY_TYPE_BONUS) != 0) {
						if (e2.subtype == 0) {
							if (kunai_power_level < 3) {
								kunai_power_level++;
							}
						} else if (e2.subtype == 1) {
							if (entity[0].hp < entity[0].max_hp) {
								entity[0].hp++;
							}
						} else if (e2.subtype == 2) {
							// bonus that gives 20 seconds more to level maximum time
							level_max_time_sec += 20;
							DrawHUD_time_pulse_start_time = current_time;
						} else if (e2.subtype == 3) {
							if (ninjutsu_num < 9) {
								ninjutsu_num++;
								DrawHUD_ninjitsu_start_time = current_time;
							}
						}
						// sound
						sound.PlaySoundFX(id_bonus_taken_sound);
						// remove the bonus item
						e2.type = 0;
					}

					// only if akane is over moving platform
					if ((e2.type & ENTITY_TYPE_MOVING_PLATFORM) != 0 && e.y <= e2.y + map.tile_size / 2 && e.vy > 0) {
						// also when falling platform is still, if colliding it must start falling
						if ((e2.type & ENTITY_TYPE_MOVING_PLATFORM_FALLING) != 0 && e2.status != 1024) {
							e2.set_status(1024, current_time);
						}
						// Akane must be over platform and move with it
						e.x += e2.vx;
						e.y += e2.vy;
						// stick to the platform and take its speed
						if ((e.status & 128) == 0) {
							e.y = e2.y;
							// Riding a platform that has reached or passed its end_y gives no
							// vertical speed.
							e.vy = (e2.end_y <= e2.y) ? 0 : e2.vy;
						}
						if ((e.status & 1024) != 0) {
							e.set_status(64, current_time);
						}
					}

					// end of the level has been reached
					if ((e2.type & ENTITY_TYPE_LEVEL_END) != 0 && (e.status & 80) != 0) {
						e.set_status(64, current_time);
						// walking to the right toward next level
						e.vx = 5;
						SetGamePhase(GAME_LEVEL_EXITING, current_time);
						// softly stop any music
						sound.SetVolumeMusicTarget(0);
						e2.type = 0;
					}

					// check when triggers are activated
					if ((e2.type & ENTITY_TYPE_TRIGGER) != 0 && (e2.subtype < 8 || ((e.status & 80) != 0))) {
						ActivateTrigger(ref e2, current_time);
						// now the trigger may be removed
						e2.type = 0;
					}
				}
			}
			// manage jumping
			if ((e.status & 13312) == 0) {
				if (isActActivated(ACT_JUMP, false) == true) {
					if (e.status == 2048) {
						// jump away from the wall
						if ((e.isLeftFacing == true && joy_x > 0.3f) || (e.isLeftFacing == false && joy_x < -0.3f)) {
							// Wall jump: push off at speed 8 away from the wall and flip facing.
							// The wall slide status only ends through the status change below.
							e.vx = 8 * (e.isLeftFacing == true ? +1 : -1);
							e.vy = -8;
							e.isLeftFacing = !e.isLeftFacing;
							e.set_status(1024, current_time);
							sound.PlaySoundFX(id_akane_jump_sound);
							GenerateSmokeParticles(e.x, e.y, 10, current_time);
						// small jump along the wall
						} else if (joy_y < -0.4f) {
							e.vx = 2 * (e.isLeftFacing == true ? +1 : -1);
							e.vy = -2;
							e.y += e.vy;
							e.set_status(1024, current_time);
						} else {
							// otherwise discard the jump command
							isActActivated(ACT_JUMP, true);
						}
					} else {
						// start to fly upward
						e.vy = -5;
						e.y += e.vy;
						if (e.status != 128) {
							e.set_status(128, current_time);
							sound.PlaySoundFX(id_akane_jump_sound);
						}
						// Holding jump keeps vy at -5 each frame until status_counter passes 15.
						// After that the character falls, which caps the jump height.
						if (e.status_counter > 15) {
							e.set_status(1024, current_time);
						}
					}
				} else {
					if (e.status == 128) {
						e.set_status(1024, current_time);
					}
				}
			} else {
				// discard the jump command in these statuses
				isActActivated(ACT_JUMP, true);
			}
			// stop when hitting the roof
			if (e.vy < 0) {
				// Pushes the entity down one pixel at a time until its top is clear.
				while (isEntityAgainstRoof(ref e) == true) {
					e.y++;
					e.vy = 0;
					if ((e.status & 128) != 0) {
						e.set_status(1024, current_time);
					}
				}
			}
			// manage squatting Akane
			if (joy_y < -0.4f) {
				if ((e.status & 16256) == 0) {
					e.set_status(256, current_time);
				}
				// allow to turn around while squatting
				if (e.status == 256 && Math.Abs(joy_x) > 0.2f) {
					e.isLeftFacing = joy_x < 0;
				}
			}
			// manage status going back up from squat
			if (joy_y > -0.4f && e.status == 256) {
				e.set_status(512, current_time);
			}
			// 0.1 seconds
			if (e.status == 512 && (current_time - e.start_time) > 100) {
				e.set_status(16, current_time);
			}
			// end of the push back after being hit
			if (e.status == ENTITY_STATUS_HIT && (current_time - e.start_time) > 300) {
				if (e.hp > 0) {
					e.flickering_counter = 180;
					e.set_status(1024, current_time);
				} else {
					hasAkaneLost = true;
				}
			}
			// check if Akane has lost: time over, fallen off the map or left behind by a triggered platform
			if (e.status != 8192) {
				if (LevelTimeLeft(current_time) == 0) {
					hasAkaneLost = true;
				}
				if (e.y > map.HeightPixel() + 128) {
					hasAkaneLost = true;
				}
				// check if Akane has been trapped
				if (isTriggeredPlatformActivated() == true && isOnscreen(e.x, e.y, 96, 96, 96, 96) == false) {
					hasAkaneLost = true;
				}
			}
			if (hasAkaneLost == true) {
				e.set_status(8192, current_time);
				e.vy = -4;
				sound.StopMusic();
				sound.PlaySoundFX(id_akane_die_sound);
			}
			if (e.status == 8192) {
				e.vx -= Math.Sign(e.vx) * 0.05f;
				if (Math.Abs(e.vx) < 0.1f) {
					e.vx = 0;
				}
				// The game phase changes 4 seconds after losing. The message depends on whether
				// time ran out.
				if ((current_time - e.start_time) > 4000 && game_phase != GAME_LEVEL_FAILED) {
					SetGamePhase(GAME_LEVEL_FAILED, current_time);
					SetInfoText(language.Item((LevelTimeLeft(current_time) == 0) ? 18 : 17), current_time, 4000, true);
				}
			}

			// manage shooting with kunai
			if ((e.status & 12288) == 0 && isActActivated(ACT_FIRE, true) == true && e.firing_start_time == -1) {
				// now we can generate a kunai thrown by Akane
				e.firing_start_time = current_time;
				if (e.status == 64) {
					// Throwing while walking stops Akane.
					e.vx = 0;
				}
				GenerateAkaneKunai(current_time);
				kunai_less_stage = false;
			}
			// end throwing kunai
			if ((current_time - e.firing_start_time) > 160) {
				e.firing_start_time = -1;
			}
			if (e.flickering_counter > 0) {
				e.flickering_counter--;
			}
			UpdateAkane_GenerateSplashes(ref e, current_time);
		}
		void UpdateAkaneKunai_SetFalling(ref Entity e, bool isHittingWall, long current_time) {
			// Hitting a wall reverses the kunai at one eighth of its speed: vx 10 becomes -1.25.
			// Otherwise it keeps its direction at one eighth speed.
			e.vx /= ((isHittingWall == true) ? -1 : +1) * 8.0f;
			e.vy = -2.5f;
			e.set_status(1024, current_time);
		}
		void DestroyManekineko(int tile_x, int tile_y, float vx, long current_time) {
			// remove tile from map
			map.SetMaskAtPosition(tile_x, tile_y, 0);
			float x, y;
			int tile_size;
			tile_size = map.tile_size;
			x = tile_x * tile_size;
			y = tile_y * tile_size;
			// create four crumpled pieces of cat to fall off and hit the floor
			GenerateEntityGeneric(ENTITY_TYPE_MANEKINEKO_FRAGMENT, 0, x, y, vx / 4, -3.5f, id_manekineko, tile_size / 2, 0, current_time);
			// The four fragments fill the quarters of the tile. Left pieces get a quarter of the
			// kunai speed and right pieces half, and top pieces are thrown higher.
			GenerateEntityGeneric(ENTITY_TYPE_MANEKINEKO_FRAGMENT, 1, x, y + tile_size / 2, vx / 4, -1.5f, id_manekineko, tile_size / 2, 0, current_time);
			GenerateEntityGeneric(ENTITY_TYPE_MANEKINEKO_FRAGMENT, 2, x + tile_size / 2, y, vx / 2, -3.5f, id_manekineko, tile_size / 2, 0, current_time);
			GenerateEntityGeneric(ENTITY_TYPE_MANEKINEKO_FRAGMENT, 3, x + tile_size / 2, y + tile_size / 2, vx / 2, -1.5f, id_manekineko, tile_size / 2, 0, current_time);
			sound.PlaySoundFX(id_manekineko_broken_sound);
		}
		bool isManekinekoTile(int k) {
			// Manekineko tiles run from 60 up to, but not including, 70. Tiles above 62
			// also drop a bonus when destroyed.
			return (k >= 60 && k < 70);
		}
		void UpdateAkaneKunai(int id, long current_time) {
			int i;
			int tile_size;
			int tile_x = 0, tile_y = 0;
			Entity kunai, platform;
			bool kunai_supported;
			kunai = entity[id];
			// move the kunai
			kunai.x += kunai.vx;
			if (kunai.status == 1024) {
				kunai.vy += GRAVITY;
			}
			kunai.y += kunai.vy;
			// delete kunai if too far away from screen
			if (isOnscreen(kunai.x, kunai.y, 480) == false) {
				kunai.type = 0;
			}
			if (kunai.status != 1024) {
				// detect if further going is disabled by moving platforms
				kunai_supported = false;
				for (i = 0; i < MAX_ENTITIES; i++) {
					platform = entity[i];
					if (i != id && (platform.type & ENTITY_TYPE_MOVING_PLATFORM) != 0 && Entity.areColliding(ref kunai, ref platform)) {
						kunai_supported = true;
					}
				}
				// slow down or drop
				if (isEntityAgainstWall(ref kunai, kunai.isLeftFacing, ref tile_x, ref tile_y) || kunai_supported) {
					int hit_tile = map.GetTileAtPosition(tile_x, tile_y);
					if (isManekinekoTile(hit_tile) == true) {
						// show a hit effect
						GenerateHitParticles(kunai.x, kunai.y, current_time);
						DestroyManekineko(tile_x, tile_y, kunai.vx, current_time);
						// destroy kunai
						kunai.type = 0;
						// generate a bonus by hitting some manekineko
						if (hit_tile > 62) {
							tile_size = map.tile_size;
							int generation_type = ENTITY_TYPE_BONUS;
							// Bonus subtype follows the tile number: 63 gives 0 (kunai power), 64
							// gives 1 (heart), 65 gives 2 (time). Any higher tile gives 3 or more
							// with the smart bomb picture.
							int bonus_type = hit_tile - 63;
							float x = tile_x * tile_size + 16;
							float y = tile_y * tile_size + 16;
							float vx = 0, vy = 0;
							int id_pict;
							switch (hit_tile) {
								case 65: id_pict = id_hourglass; break;
								case 64: id_pict = id_heart; break;
								case 63: id_pict = id_pow; break;
								default: id_pict = id_smart_bomb; break;
							}
							GenerateEntityGeneric(generation_type, bonus_type, x, y, vx, vy, id_pict, tile_size / 2, 0, current_time);
						}
					} else {
						UpdateAkaneKunai_SetFalling(ref kunai, true, current_time);
					}
				}
			}
		}
		void UpdateEnemyKunai(int id, long current_time) {
			int i;
			Entity kunai, platform;
			kunai = entity[id];
			// move the kunai
			kunai.x += kunai.vx;
			if (kunai.status == 1024) {
				kunai.vy += GRAVITY;
			}
			kunai.y += kunai.vy;
			// delete kunai if too far away from screen
			if (isOnscreen(kunai.x, kunai.y, 480) == false) {
				kunai.type = 0;
			}
			// destroy it against walls
			if (isEntityAgainstWall(ref kunai, kunai.isLeftFacing)) {
				// Enemy kunai vanish on walls and on moving platforms instead of falling.
				kunai.type = 0;
			}
			// check if enemy kunai collides with any of the moving platforms
			for (i = 0; i < MAX_ENTITIES; i++) {
				platform = entity[i];
				if (i != id && (platform.type & ENTITY_TYPE_MOVING_PLATFORM) != 0 && Entity.areColliding(ref kunai, ref platform)) {
					kunai.type = 0;
				}
			}
		}
		void UpdateParticle(int id, long current_time) {
			Entity particle = entity[id];
			// some particles are affected by gravity
			if ((particle.type & 0x30000000) != 0) {
				particle.vy += GRAVITY;
			}
			// have them move
			particle.x += particle.vx;
			particle.y += particle.vy;
			// check if going offscreen
			if (isOnscreen(particle.x, particle.y, 128) == false) {
				particle.type = 0;
			}
			// some particles are stopped by walls
			if (isEntityAgainstWall(ref particle, particle.isLeftFacing) && (particle.type & 0x34000000) != 0) {
				particle.type = 0;
			}
			// check if it is time to disappear
			if (current_time > particle.start_time) {
				particle.type = 0;
			}
		}
		void UpdateManekinekoFragment(int id, long current_time) {
			Entity particle = entity[id];
			// have them move
			particle.x += particle.vx;
			particle.vy += GRAVITY;
			particle.y += particle.vy;
			// check if going offscreen
			if (isOnscreen(particle.x, particle.y, 128) == false) {
				particle.type = 0;
			}
		}
		void UpdateEnemyMonkHat(int id, long current_time) {
			Entity hat = entity[id];
			// move the hat
			hat.x += hat.vx;
			hat.y += hat.vy;
			// check if no father! then enemy monk's hat must be cleared up when offscreen
			if (hat.father == -1 && isOnscreen(hat.x, hat.y, 480) == false) {
				hat.type = 0;
			}
			if (hat.status == 8192) {
				// falling down
				hat.vy += GRAVITY;
			} else if (hat.father != -1) {
				Entity father = entity[hat.father];
				int time = (int)(current_time - hat.start_time);
				// After 400 ms the hat brakes and then heads back, and its speed is capped at 8.
				if (time > 400) {
					// decelerate besides moving downwards
					hat.vx += (hat.isLeftFacing == true ? +1 : -1) * 0.2f;
				}
				if (Math.Abs(hat.vx) >= 8) {
					hat.vx = Math.Sign(hat.vx) * 8;
				} else {
					// The hat sinks 0.4 pixels per frame until it reaches full speed.
					hat.y += 0.4f;
				}
				// if collision is detected, destroy enemy monk's hat and restore the enemy monk state
				if (Entity.areColliding(ref hat, ref father) == true && time > 1000) {
					father.firing_start_time = -1;
					if (father.status == 64) {
						father.status_counter = 0;
					}
					hat.type = 0;
				}
			} else {
				// no friction!
				hat.vx += Math.Sign(hat.vx) * 0.2f;
			}
		}
	}
}
