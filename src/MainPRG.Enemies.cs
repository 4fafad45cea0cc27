/*
 * Runs the per-frame behaviour of the enemies, bosses, moving platforms and Akane's mantle, and
 * spawns particles and enemies into the shared entity array. Each update reads one slot of that
 * array, with Akane always at slot 0, and changes the Entity object in place. Kunai hits are found
 * by scanning the array for Akane's kunai and then resolved by the enemy or the boss damage
 * routine. Many state flags are large powers of two tested as bits of status, and status_counter
 * drives the timing of each state. Screen tests, line-of-sight checks and tile queries decide when
 * enemies turn, fire or are removed.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using System.IO.IsolatedStorage;
using System.Timers;

using Steamworks;

namespace AkaneTheKunoichi {
	public partial class MainPRG	: Microsoft.Xna.Framework.Game {
		#region Particles
		/// <summary>
		/// Ten hit sparks start 3 px out along random directions, each with a lifetime of 200 ms
		/// plus a random extra.
		/// </summary>
		private void GenerateHitParticles(float x, float y, long current_time) {
			int nParticles = 10;
			for (int i=0; i<nParticles; i++) {
				float angle = MathHelper.ToRadians(Cx.Rand(360));
				float vx = (float)Math.Cos(angle);
				float vy = (float)Math.Sin(angle);
				float speed = Cx.Rand(4) + 1;
				GenerateEntityGeneric(ENTITY_TYPE_PARTICLE_HIT, 1, x+vx*3, y+vy*3, vx*speed, vy*speed, id_particle_hit, 4, 0, current_time+200+Cx.Rand(200));
			}
		}

		/// <summary>
		/// Same pattern as the hit sparks but with caller-chosen count, subtype 2, a wider 4 px
		/// start ring and higher speeds.
		/// </summary>
		private void GenerateNinjutsuParticles(float x, float y, int n, long current_time) {
			for (int i=0; i<n; i++) {
				float angle = MathHelper.ToRadians(Cx.Rand(360));
				float vx = (float)Math.Cos(angle);
				float vy = (float)Math.Sin(angle);
				float speed = Cx.Rand(10) + 4;
				GenerateEntityGeneric(ENTITY_TYPE_PARTICLE_HIT, 2, x+vx*4, y+vy*4, vx*speed, vy*speed, id_particle_hit, 4, 0, current_time+200+Cx.Rand(200));
			}
		}

		private void GenerateSmokeParticles(float x, float y, float intensity, long current_time) {
			// The count grows with the square of intensity, e.g. intensity 3 gives 9 particles,
			// while 0.6 truncates to 0.
			int nParticles = (int)(intensity*intensity);
			for (int i=0; i<nParticles; i++) {
				// Angles start at 225 degrees; with y growing downward this sends the smoke upward
				// instead of into the ground.
				float angle = MathHelper.ToRadians(Cx.Rand(90) + 225);
				float vx = (float)Math.Cos(angle);
				float vy = (float)Math.Sin(angle);
				float speed = Cx.Rand(10)/10.0f + 1.0f;
				GenerateEntityGeneric(ENTITY_TYPE_PARTICLE_SMOKE, 0, x+vx*3.0f, y+vy*3.0f, vx*speed, vy*speed, id_particle_smoke, 12, 0, current_time+500+Cx.Rand(500));
			}
		}

		private void GenerateSnowParticles(float x, float y, float vx, int n, long current_time) {
			for (int i=0; i<n; i++) {
				// Upward speed grows with half the horizontal speed, and horizontal velocity is
				// half the mover's vx reversed, so the snow is kicked back behind it.
				float vyy = Math.Abs(vx)/2.0f + Cx.Rand(10)/5.0f + 1.0f;
				GenerateEntityGeneric(ENTITY_TYPE_PARTICLE_SNOW, 0, x, y-4, -vx/2.0f, -vyy, id_particle_snow, 8, 0, current_time+500+Cx.Rand(500));
			}
		}
		#endregion

		#region Update Functions
		/// <summary>
		/// Only stores the frame count; the camera update is what consumes
		/// Update2dCamera_shake_counter.
		/// </summary>
		private void ActivateScreenShake(int nFrames) {
			Update2dCamera_shake_counter = nFrames;
		}

		/// <summary>
		/// Integrates motion with gravity capped at MAX_GRAVITY and horizontal friction of 0.02 per
		/// frame, snapping vx to 0 below 0.05 so it can't drift forever.
		/// </summary>
		private void UpdateEntityFalling(ref Entity e, long current_time) {
			e.x += e.vx;
			e.y += e.vy;
			e.vy += GRAVITY;
			if (e.vy>MAX_GRAVITY) {
				e.vy = MAX_GRAVITY;
			}
			if (Math.Abs(e.vx)>0.05f) {
				e.vx -= Math.Sign(e.vx)*0.02f;
			} else {
				e.vx = 0;
			}
			// On landing, fast impacts bounce back at half speed. vy is already negative here, so
			// the smoke intensity is, say, -3 after a landing at 6, which still gives 9 particles
			// because it is squared.
			if (isEntityFalling(ref e, 0) == false) {
				if (Math.Abs(e.vy)>4.0) { // Bouncing
					e.vy *= -0.5f;
					sound.PlaySoundFX(id_enemy_bounce_A_sound, false);
					GenerateSmokeParticles(e.x, e.y, e.vy, current_time);
					ActivateScreenShake(4);
				} else {
					// Slow landings stop dead; only those above 0.5 get a sound, smoke and shake.
					if (e.vy>0.5f) {
						sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
						GenerateSmokeParticles(e.x, e.y, e.vy, current_time);
						ActivateScreenShake(4);
					}
					e.vy = 0;
				}
			} else {
				// While airborne, hitting a wall in the direction of travel kills horizontal
				// motion.
				if (isEntityAgainstWall(ref e, e.vx<0.0f)) {
					e.vx = 0;
				}
			}
		}

		private void UpdateEntityFloatingHearts(ref Entity e, long current_time) {
			// Sways ±32 px around start_x; status_counter*4 wraps every 90 ticks, so one sway
			// cycle takes 90 ticks.
			e.x = e.start_x + 32.0f*(float)Math.Sin(MathHelper.ToRadians(e.status_counter*4 % 360));
			e.y += e.vy;
			// Setting type to 0 is how entities are removed throughout this code.
			if (isOnscreen(e.x, e.y, 128.0f) == false) {
				e.type = 0;
			}
		}

		/// <summary>
		/// Kunai whose status is 1024 are skipped and so can't hit. On true, kunai holds the
		/// colliding entity, and only then should the caller use it.
		/// </summary>
		private bool isCollidingAgainstAkaneKunai(ref Entity e, out Entity kunai) {
			kunai = null;
			for (int i=0; i<MAX_ENTITIES; i++) {
				kunai = entity[i];
				if (kunai.type != ENTITY_TYPE_AKANE_KUNAI) {
					continue;
				}
				if (kunai.status == 1024) {
					continue;
				}
				if (Entity.areColliding(ref e, ref kunai)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Entity is a reference type (kunai is assigned null), so changes made through e land
		/// directly in entity[id].
		/// </summary>
		private void UpdateEnemyGeneric(int id, long current_time) {
			float angle;
			Entity e = entity[id];
			Entity kunai;
			Entity akane = entity[0];

			// Shooting ninjas may start a new attack only after 2000 ms, when firing_start_time
			// goes back to -1.
			if (current_time-e.firing_start_time>2000 && e.type == ENTITY_TYPE_SHOOTING_NINJA) {
				e.firing_start_time = -1;
			}

			// Status 32 lasts one second before the enemy switches to the walking/attacking status
			// 64.
			if (e.status == 32 && current_time-e.start_time>1000) {
				e.set_status(64, current_time);
			}
			if (e.status == 64) {
				// The shooter fires only when idle, facing Akane, fully on screen, at least 120
				// ticks into its state and with a clear line of sight.
				if (e.type == ENTITY_TYPE_SHOOTING_NINJA && e.firing_start_time == -1 && Math.Sign(akane.x-e.x) == Math.Sign(e.vx) && isOnscreen(e.x, e.y, 0) && e.status_counter>120 && isEntityVisible(ref e, ref akane)) {
					// This is the angle between the direction to Akane and the vertical. Firing
					// needs more than 30 degrees (pi/6): Akane straight above gives 0 and no shot,
					// while Akane level gives pi/2 and a shot.
					angle = Math.Abs(Math.Abs((float)Math.Atan2(akane.y-e.y, akane.x-e.x)) - MathHelper.PiOver2);
					if (angle>0.5235988f) {
						e.firing_start_time = current_time;
						e.isShotGenerated = false;
					}
				}
				// The monk needs Akane within five tiles vertically and 60 ticks in its state; it
				// shares the same vertical-angle gate.
				if (e.type == ENTITY_TYPE_MONK && e.firing_start_time == -1 && Math.Sign(akane.x-e.x) == Math.Sign(e.vx) && Math.Abs(akane.y-e.y)<map.tile_size*5 && e.status_counter>60 && isEntityVisible(ref e, ref akane) && isOnscreen(e.x, e.y, 32)) {
					angle = Math.Abs(Math.Abs((float)Math.Atan2(akane.y-e.y, akane.x-e.x)) - MathHelper.PiOver2);
					if (angle>0.5235988f) {
						e.firing_start_time = current_time;
						e.isShotGenerated = false;
					}
				}
				if (e.firing_start_time == -1) {
					// Walkers turn around at walls and at ledges, where isEntityFalling is true,
					// and reset start_x at each turn.
					if (isEntityAgainstWall(ref e, e.isLeftFacing) || isEntityFalling(ref e, 0)) {
						e.isLeftFacing = !e.isLeftFacing;
						e.vx = Math.Abs(e.vx)*(e.isLeftFacing ? -1 : 1);
						e.start_x = e.x;
					}
					e.x += e.vx;
				} else {
					// The shot is released 400 ms into the firing pose and only once, guarded by
					// isShotGenerated.
					if (current_time-e.firing_start_time>400 && !e.isShotGenerated) {
						e.isShotGenerated = true;
						if (e.type == ENTITY_TYPE_SHOOTING_NINJA) {
							angle = (float)Math.Atan2(akane.y-e.y, akane.x-e.x);
							// The kunai is aimed straight at Akane at speed 4 from 28 px above the
							// enemy's base.
							GenerateEnemyKunai(e.x, e.y-28, (float)Math.Cos(angle)*4.0f, (float)Math.Sin(angle)*4.0f, current_time);
							if (e.status == 64) {
								e.status_counter = 0;
							}
						}
						if (e.type == ENTITY_TYPE_MONK) {
							// The hat flies horizontally toward Akane at speed 8 and is given this
							// enemy's id.
							GenerateEnemyMonkHat(e.x, e.y-38, (akane.x>e.x ? 1 : -1) * (8), 0, 64, id, current_time);
						}
					}
				}
			}
			// The hit stun lasts 100 ms; afterwards walking ninjas turn to face Akane, and vx is
			// realigned with facing.
			if (e.status == ENTITY_STATUS_HIT) {
				if (current_time-e.start_time>100) {
					e.set_status(64, current_time);
					if (e.type == ENTITY_TYPE_WALKING_NINJA) {
						e.isLeftFacing = entity[0].x < e.x;
					}
					e.vx = Math.Abs(e.vx)*(e.isLeftFacing ? -1 : 1);
					e.start_x = e.x;
				}
			}

			// Status 8192 is the death state set below; the body falls under UpdateEntityFalling
			// and is removed once 480 px off screen.
			if (e.status == 8192) {
				UpdateEntityFalling(ref e, current_time);
				if (isOnscreen(e.x, e.y, 480) == false) {
					e.type = 0;
				}
			}

			// Dead enemies ignore kunai, so one enemy can't consume further kunai.
			if (e.status != 8192 && isCollidingAgainstAkaneKunai(ref e, out kunai) == true) {
				e.hp -= kunai.damage;
				if (e.hp<=0) {
					e.set_status(8192, current_time);
					// The death knockback follows the kunai's direction, with an upward kick of 6.
					e.vx = Math.Sign(kunai.vx)*2;
					e.vy = -6;
					// Other entities that link to this enemy through father get -1, so they stop
					// referring to a dead slot.
					UnsetEntitySon(id);
					if (e.type == ENTITY_TYPE_MONK && e.firing_start_time == -1) {
						// A monk that dies while not mid-throw drops its hat as a falling, unowned
						// entity.
						GenerateEnemyMonkHat(e.x, e.y-38, (e.isLeftFacing ? -1 : 1) * 2, -5, 8192, -1, current_time);
					}
				} else {
					e.set_status(ENTITY_STATUS_HIT, current_time);
				}
				GenerateHitParticles(kunai.x, kunai.y, current_time);
				sound.PlaySoundFX(id_kunai_hitting, false);
				// The kunai is removed on every hit, lethal or not.
				kunai.type = 0;
			}
		}

		private void UnsetEntitySon(int id) {
			for (int i=0; i<MAX_ENTITIES; i++) {
				if (entity[i].father == id) {
					entity[i].father = -1;
				}
			}
		}

		/// <summary>
		/// Status bits: 16 means hanging, and it smokes for its first 32 ticks; 1024 means falling;
		/// 8192 means shattered.
		/// </summary>
		private void UpdateEnemyStalactite(int id, long current_time) {
			Entity e = entity[id];
			e.y += e.vy;
			if ((e.status & 16) != 0 && e.status_counter < 32) {
				GenerateSmokeParticles(e.x, e.y-48, 1.0f, current_time);
			}
			if ((e.status & 1024) != 0) {
				e.vy += GRAVITY;
				// The floor is fixed at tile row 53, the same row Boss 3 lands on.
				int floor_y = 53*map.tile_size;
				if (e.y>floor_y) {
					e.set_status(8192, current_time);
					e.vy = 0;
				}
			}
			// The shattered stalactite stays 30 ticks before removal.
			if ((e.status & 8192) != 0 && e.status_counter>30) {
				e.type = 0;
			}
		}

		private void UpdateEnemySpikes(int id, long current_time) {
			Entity spikes = entity[id];
			// Subtypes 0 and 1 keep collision as it is. Higher subtypes toggle it every 120 ticks
			// over a 240-tick cycle: subtype 2 is harmless in the first half and others in the
			// second. At counter 50, subtype 2 is disabled and subtype 3 is enabled.
			if (spikes.subtype>1) {
				if ((spikes.status_counter%240 < 120) == (spikes.subtype == 2)) {
					spikes.disable_collision();
				} else {
					spikes.enable_collision();
				}
			}
		}

		/// <summary>
		/// Moves factor one step toward target per call and leaves it when equal; it can hover
		/// around target if the gap isn't a multiple of step.
		/// </summary>
		private float UpdateAkaneMantle_UpdateFactor(float factor, float target, float step) {
			if (factor<target) {
				factor += step;
			} else
			if (factor>target) {
				factor -= step;
			}
			return factor;
		}

		/// <summary>
		/// Piece 1 sits at eased offsets from its father, and pieces 2–16 chase their fathers with
		/// a damped spring. The easing factors are shared fields, so they advance once per piece
		/// per frame.
		/// </summary>
		private void UpdateAkaneMantle(int id, long current_time) {
			Entity mantle = entity[id];
			Entity akane = entity[0];
			Entity father = entity[mantle.father];
			float target, offset_y;
			if (id == 1) { // Only the first Akane's mantle piece follows a few pixels behind Akane.
				// The horizontal offset is 12 px when Akane's status has bit 1024 or 128 set and 6
				// px otherwise, eased by 2 px per frame.
				target = (((akane.status & 1152) != 0) ? 12 : 6) * (akane.isLeftFacing ? -1 : 1) ; UpdateAkaneMantle_factor_a = UpdateAkaneMantle_UpdateFactor(UpdateAkaneMantle_factor_a, target, 2); mantle.x = father.x + UpdateAkaneMantle_factor_a;
				// The vertical lift is 16 px for status 256 and 28 px otherwise.
				target = akane.status == 256 ? 16 : 28; UpdateAkaneMantle_factor_b = UpdateAkaneMantle_UpdateFactor(UpdateAkaneMantle_factor_b, target, 2); mantle.y = father.y - UpdateAkaneMantle_factor_b;
				// Wind decays by 10% per frame and gets a random nudge every 20 frames, but only
				// while Akane's status is 16.
				UpdateAkaneMantle_wind_factor *= 0.9f;
				if (akane.status == 16) {
					if (++UpdateAkaneMantle_wind_counter == 20) {
						UpdateAkaneMantle_wind_factor += (Cx.Rand(7) - 4)*0.1f;
						UpdateAkaneMantle_wind_counter = 0;
					}
				}
			} else { // The other pieces are following Akane's mantle with a small elastic force
				// Adds nine times the gap to vx and then divides by 10, so new vx = (old vx +
				// 9·gap)/10. With vx 0 and a 10 px gap the piece moves 9 px.
				target = akane.isLeftFacing ? +1.5f : -1.5f; UpdateAkaneMantle_factor_c = UpdateAkaneMantle_UpdateFactor(UpdateAkaneMantle_factor_c, target, 0.04f); mantle.vx += (father.x + UpdateAkaneMantle_factor_c - mantle.x) * 9;
				// The vertical offset grows with the piece's id: piece 5 with factor 8 hangs 0.625
				// px below its father.
				target = akane.status == 256 ? 16.0f : 8.0f; UpdateAkaneMantle_factor_d = UpdateAkaneMantle_UpdateFactor(UpdateAkaneMantle_factor_d, target, 0.5f); offset_y = id/UpdateAkaneMantle_factor_d;
				target = akane.vy<0.0f ? 9.0f : 7.0f; UpdateAkaneMantle_factor_e = UpdateAkaneMantle_UpdateFactor(UpdateAkaneMantle_factor_e, target, 0.01f); mantle.vy += (father.y + offset_y - mantle.y + UpdateAkaneMantle_wind_factor)*UpdateAkaneMantle_factor_e;
				mantle.vx /= 10.0f;
				mantle.vy /= 10.0f;
				mantle.x += mantle.vx;
				mantle.y += mantle.vy;
			}
		}

		private void UpdateAkaneMantleAll(long current_time) {
			// Ids run 1 to 16 in ascending order, so a piece whose father has a lower id follows
			// that father's position from this frame.
			for (int i=0; i<16; i++) { // Update each mantle entity following the central entity (Akane).
				UpdateAkaneMantle(i + 1, current_time);
			}
		}
		#endregion

		#region Drawing Functions
		/// <summary>
		/// Applies the drawing camera matrix directly, with none of the scaling isOnscreen uses.
		/// </summary>
		public void Pos2Screen(ref Vector3 in_point, out Vector3 out_point) {
			Vector3.Transform(ref in_point, ref DrawScreen_camera_matrix, out out_point);
		}

		public bool isOnscreen(float x, float y, float margin_left, float margin_top, float margin_right, float margin_bottom) {
			// Because the point is scaled by 1000 and the result divided back, the linear part of
			// isOnscreen_matrix applies fully while its translation is reduced 1000-fold. The Z of
			// the shared isOnscreen_pointA field is left as it stands.
			isOnscreen_pointA.X = x*1000.0f;
			isOnscreen_pointA.Y = y*1000.0f;
			Vector3.Transform(ref isOnscreen_pointA, ref isOnscreen_matrix, out isOnscreen_pointB);
			isOnscreen_pointB /= 1000.0f;
			// The screen is 960×540; a positive margin widens the accepted area on that side, and
			// a negative one narrows it.
			return isOnscreen_pointB.X>-margin_left && isOnscreen_pointB.Y>-margin_top && isOnscreen_pointB.X<960.0f  +margin_right && isOnscreen_pointB.Y<540.0f +margin_bottom;
		}
		public bool isOnscreen(float x, float y, float margin) {
			return isOnscreen(x, y, margin, margin, margin, margin);
		}
		#endregion

		#region Generate Entities Functions
		/// <summary>
		/// These wrappers pick the entity type and sprite id. Callers treat a negative id as
		/// failure to spawn.
		/// </summary>
		private int GenerateWalkingNinja(float x, float y, long current_time, bool isAppearing) {
			return GenerateEnemyGeneric(ENTITY_TYPE_WALKING_NINJA, id_enemy_walking_ninja, x, y, current_time, isAppearing);
		}

		private int GenerateShootingNinja(float x, float y, long current_time, bool isAppearing) {
			return GenerateEnemyGeneric(ENTITY_TYPE_SHOOTING_NINJA, id_enemy_shooting_ninja, x, y, current_time, isAppearing);
		}

		private int GenerateMonk(float x, float y, long current_time, bool isAppearing) {
			return GenerateEnemyGeneric(ENTITY_TYPE_MONK, id_enemy_monk, x, y, current_time, isAppearing);
		}

		private int GenerateDog(float x, float y, long current_time, bool isAppearing) {
			int id = GenerateEnemyGeneric(ENTITY_TYPE_DOG, id_enemy_dog, x, y, current_time, isAppearing);
			if (id >= 0) {
				// Dogs run at three times the default speed, and their collision box is lower (20
				// px tall) than the default.
				entity[id].vx *= 3;
				entity[id].set_cbox(-15, -20, 15, 0);
				sound.PlaySoundFX(id_dogs_barking_sound, false);
			}
			return id;
		}

		private int GenerateStalactite(float x, float y, long current_time, bool isAppearing) {
			int id = GenerateEnemyGeneric(ENTITY_TYPE_STALACTITE, id_enemy_stalactite, x, y, current_time, isAppearing);
			if (id >= 0) {
				// Status 16 is the hanging state that UpdateEnemyStalactite and Boss 3 look for.
				entity[id].set_status(16, current_time);
				entity[id].set_cbox(-8, -60, 8, 0);
			}
			return id;
		}

		/// <summary>
		/// subtype feeds the collision toggle in UpdateEnemySpikes; spikes never use the appearing
		/// flag.
		/// </summary>
		private int GenerateSpikes(float x, float y, long current_time, int subtype) {
			int id = GenerateEnemyGeneric(ENTITY_TYPE_SPIKES, id_enemy_spikes, x, y, current_time, false);
			if (id >= 0) {
				Entity spikes = entity[id];
				spikes.set_status(16, current_time);
				spikes.set_cbox(-8, -28, 8, 0);
				spikes.subtype = subtype;
			}
			return id;
		}
		#endregion

		#region Boss Functions
		/// <summary>
		/// Samples tiles in half-tile steps over a box 1.5 times the boss's collision width,
		/// smashing every lucky-cat tile it touches in the boss's direction of travel.
		/// </summary>
		private void UpdateBoss_1_DestroyManekinekos(ref Entity e, long current_time) {
			float lx, rx, top_y, bottom_y;
			lx = e.cbox_x1*1.5f;
			rx = e.cbox_x2*1.5f;
			top_y = e.cbox_y1;
			bottom_y = e.cbox_y2;
			for (float y=top_y; y<bottom_y; y+=map.tile_size/2) {
				for (float x=lx; x<=rx; x+=map.tile_size/2) {
					int tx = (int)(e.x + x)/map.tile_size;
					int ty = (int)(e.y + y)/map.tile_size;
					int tile = map.GetTileAtPosition(tx, ty, 0);
					if (isManekinekoTile(tile) == true) {
						DestroyManekineko(tx, ty, e.vx, current_time);
					}
				}
			}
		}

		/// <summary>
		/// Cycle: status 64 hops toward Akane, and the chain 1048576 → 2097152 → 4194304 ends in
		/// the run state 8388608, which ends at a wall. Returns false only on a landing frame.
		/// </summary>
		private bool UpdateBoss_1(int id, long current_time) {
			Entity boss = entity[id];
			Entity akane = entity[0];
			boss.x += boss.vx;
			boss.y += boss.vy;
			Entity kunai;
			int i;
			// Computed after this frame's movement, and 400 px below the map's bottom edge.
			bool isTooFar = boss.y>map.HeightPixel()+400;
			UpdateBoss_1_DestroyManekinekos(ref boss, current_time);
			// While defeated the trophy call repeats every frame; cutscene 3 starts once the boss
			// falls past the limit.
			if ((boss.status & 8192) != 0) {
				SetTrophyWin(4, current_time);
				boss.vy += GRAVITY;
				if (isTooFar == true) {
					boss.type = 0;
					SetCutScene(3, current_time);
				}
				return true;
			}
			if (isTooFar == true) {
				DrawInfoText_text = "";
			}
			if ((boss.status & 8388608) != 0) {
				// A wall hit while grounded reverses at half speed, hops back 4 px and plays the
				// bounce sound four times.
				if (isEntityAgainstWall(ref boss, boss.isLeftFacing) == true && boss.vy == 0.0f) {
					boss.vx *= -0.5f;
					boss.vy -= 4.0f;
					boss.x += boss.vx*8;
					boss.y += boss.vy*2;
					ActivateScreenShake(20);
					for (i=0; i<4; i++) {
						sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
					}
				}
				// After a rebound vx and facing disagree; the boss falls until grounded, then
				// turns. Each later landing steps the status from 1048576 to 2097152, 4194304,
				// then 8388608, where it runs.
				if (boss.isLeftFacing != (boss.vx<0.0f)) { // change direction when current direction is different from advance direction
					if (isEntityFalling(ref boss, 0) == false) {
						boss.isLeftFacing = !boss.isLeftFacing;
						boss.vy = 0;
						boss.set_status(1048576, current_time);
					} else {
						boss.vy += GRAVITY;
					}
				} else {
					// While running, subtype flips sign every 32 px of x.
					boss.subtype = ((int)boss.x/32)%2 == 0 ? -1 : 1;
				}
			} else {
				boss.vy += GRAVITY;
				if (isEntityFalling(ref boss, 0) == false) {
					if ((boss.status & 64) != 0) {
						// Hops at speed 3 if Akane is more than 400 px away, otherwise 2, with an
						// upward kick of 6.
						boss.vx = (Math.Abs(boss.x - akane.x) > 400 ? 3.0f : 2.0f) * (boss.x >  akane.x ? -1 : 1);
						boss.vy = -6.0f;
						boss.isLeftFacing = boss.vx < 0.0f;
					}
					if ((boss.status & 1048576) != 0) {
						boss.vy = -6.0f;
						boss.y -= 4;
						boss.set_status(2097152, current_time);
					} else
					if ((boss.status & 2097152) != 0) {
						boss.vy = -8.0f;
						boss.y -= 4;
						boss.set_status(4194304, current_time);
					} else
					if ((boss.status & 4194304) != 0) { // boss lands and runs towards Akane
						boss.vy = 0;
						// Snaps the boss's y down to a tile boundary so the run starts exactly on
						// the floor.
						boss.y = (int)boss.y/map.tile_size*map.tile_size;
						boss.set_status(8388608, current_time);
						// Run speed rises with damage from 2 at full hp to 3.5 at zero hp; for
						// example, 5 of 10 hp gives 2.75.
						boss.vx = (2.0f + (boss.max_hp - boss.hp)*1.5f/boss.max_hp)*(boss.x > akane.x ? -1 : 1);
						boss.isLeftFacing = boss.vx<0.0f;
					}
					sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
					ActivateScreenShake(10);
					boss.subtype *= -1;
					return false;
				}
			}
			if (isCollidingAgainstAkaneKunai(ref boss, out kunai) == true) {
				// Only kunai more than 180 px above the boss's base hurt it; other kunai are
				// knocked into a falling state.
				if (kunai.y<boss.y-180) {
					UpdateBoss_ProcessDamage(ref boss, ref kunai, current_time);
				} else {
					UpdateAkaneKunai_SetFalling(ref kunai, true, current_time);
				}
			}
			return true;
		}

		/// <summary>
		/// Shared by all bosses: it removes the kunai, flickers the boss and returns false only
		/// when this hit defeats it.
		/// </summary>
		private bool UpdateBoss_ProcessDamage(ref Entity e, ref Entity kunai, long current_time) {
			e.hp -= kunai.damage;
			GenerateHitParticles(kunai.x, kunai.y, current_time);
			sound.PlaySoundFX(id_kunai_hitting, false);
			kunai.type = 0;
			e.flickering_counter = 2;
			if (e.hp<=0) {
				e.set_status(8192, current_time);
				e.vy = -6;
				e.vx = 0;
				return false;
			}
			return true;
		}

		private bool UpdateBoss_2(int id, long current_time) {
			Entity boss = entity[id];
			Entity akane = entity[0];
			Entity kunai;
			bool close_to_akane = false;
			boss.x += boss.vx;
			boss.y += boss.vy;
			// The box is reset each frame and widened again at the end only during the vulnerable
			// attack window.
			boss.set_cbox(-32, -180, 32, 0);
			if ((boss.status & 8192) != 0) {
				boss.vy += GRAVITY;
				if (boss.y>map.HeightPixel()+400) {
					boss.type = 0;
					SetCutScene(2, current_time);
				}
				return true;
			} else {
				if ((boss.status & 64) != 0) { // Boss advances towards Akane
					// status_counter/10%8 gives an 80-tick cycle: moving for ticks 0–39 and
					// standing for 40–79.
					boss.vx = (boss.status_counter/10%8>3 ? 0.0f : 2.0f) * (boss.x>akane.x ? -1 : 1);
					boss.vy = 0;
					boss.isLeftFacing = boss.x>akane.x;
					// isLeftFacing was just set from the same comparison, so in practice only the
					// 110 px distance decides the attack.
					if ((boss.x<akane.x) != boss.isLeftFacing && Math.Abs(boss.x - akane.x)<110) {
						boss.set_status(1048576, current_time); // Boss is close to Akane, launch attack
						boss.vx = 0;
					}
				}
				if ((boss.status & 1048576) != 0) { // Boss is in attack mode
					// Ticks 40–147 of the attack are the only window where kunai can damage the
					// boss.
					if (boss.status_counter>39 && boss.status_counter<148) {
						close_to_akane = true;
					}
					if (boss.status_counter == 160) { // Boss finishing attack mode, ready to start advance again
						boss.set_status(64, current_time);
					}
				}
			}
			if (isCollidingAgainstAkaneKunai(ref boss, out kunai) == true) {
				// Damage also needs the kunai between 115 and 150 px above the boss's base.
				if (kunai.y<boss.y-115 && kunai.y>boss.y-150 && close_to_akane != false) {
					UpdateBoss_ProcessDamage(ref boss, ref kunai, current_time);
				} else {
					UpdateAkaneKunai_SetFalling(ref kunai, true, current_time);
				}
			}
			if (close_to_akane == true) {
				// During the window the box reaches 100 px out on the facing side.
				boss.set_cbox(boss.isLeftFacing ? -100 : -32, -180, boss.isLeftFacing ? 32 : 100, 0);
			}
			return false;
		}

		private bool UpdateBoss_3(int id, long current_time) {
			Entity boss = entity[id];
			Entity akane = entity[0];
			boss.x += boss.vx;
			boss.y += boss.vy;
			Entity kunai;
			int i;
			if ((boss.status & 8192) != 0) { // Boss defeated, He disappears after falling down
				for (i=0; i<MAX_ENTITIES; i++) { // Destroy stalactites
					if (entity[i].type == ENTITY_TYPE_STALACTITE) {
						entity[i].type = 0;
					}
				}
				boss.vy += GRAVITY;
				if (boss.y>map.HeightPixel()+400) {
					boss.type = 0;
					SetCutScene(2, current_time);
				}
				return true;
			} else {
				const float y_margin = 8.0f;
				if ((boss.status & 128) != 0) {
					// The landing floor is tile row 53; the boss is clamped there when it passes
					// it.
					int end_y = 53 * map.tile_size;
					if (boss.y>end_y) {
						boss.vx = 0;
						boss.vy = 0;
						boss.y = end_y;
						// Landings alternate through subtype's sign. A positive subtype does a
						// small landing and hangs 8 stalactites at row 43 across 24 random
						// columns, except during cutscenes. The other kind does a heavy landing
						// and drops every hanging stalactite.
						if (boss.subtype>0) {
							boss.set_status(16, current_time);
							ActivateScreenShake(10);
							sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
							if (game_phase != GAME_CUTSCENE) {
								for (i=0; i<8; i++) {
									GenerateStalactite((44 + Cx.Rand(24))*map.tile_size, 43*map.tile_size, current_time, false);
								}
							}
						} else {
							boss.set_status(256, current_time);
							ActivateScreenShake(20);
							for (i=0; i<4; i++) {
								sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
							}
							for (i=0; i<MAX_ENTITIES; i++) {
								if (entity[i].type == ENTITY_TYPE_STALACTITE && entity[i].status == 16) {
									entity[i].set_status(1024, current_time);
								}
							}
						}
						// Water splashes every 4 px across 160 px centred on the boss.
						for (i=-80; i<80; i += 4) {
							GenerateWaterParticles(boss.x + i, boss.y-y_margin, 1, 1, current_time);
						}
						boss.subtype *= -1;
						return false;
					} else {
						boss.vy += GRAVITY; // Fall down
					}
				}
				// The wait before the next jump is 30 + 30·hp/max_hp ticks, in integer math: 60 at
				// full hp and 45 at 5 of 10 hp.
				if ((boss.status & 16) != 0 && boss.status_counter>30 + 30*boss.hp/boss.max_hp) {
					boss.vy = -3.0f;
					boss.set_status(128, current_time);
				}
				if ((boss.status & 256) != 0 && boss.status_counter>30 + 30*boss.hp/boss.max_hp) {
					boss.vy = -14.0f;
					// Dividing the gap by 95 sets a horizontal speed that carries the high jump
					// toward Akane's x.
					boss.vx = (akane.x - boss.x)/95.0f;
					boss.isLeftFacing = boss.vx<0.0f;
					boss.set_status(128, current_time);
				}
			}
			if (isCollidingAgainstAkaneKunai(ref boss, out kunai) == true) {
				UpdateBoss_ProcessDamage(ref boss, ref kunai, current_time);
			}
			return true;
		}

		private bool UpdateBoss_4(int id, long current_time) {
			Entity boss = entity[id];
			Entity akane = entity[0];
			boss.x += boss.vx;
			boss.y += boss.vy;
			Entity kunai;
			int i;
			if ((boss.status & 8192) != 0) { // Boss defeated, He disappears after falling down
				for (i=0; i<MAX_ENTITIES; i++) { // Destroy stalactites/spikes
					if (entity[i].type == ENTITY_TYPE_STALACTITE) {
						entity[i].type = 0;
					}
				}
				boss.vy += GRAVITY;
				if (boss.y>map.HeightPixel()+400) {
					boss.type = 0;
					SetCutScene(2, current_time);
				}
				return true;
			} else {
				if ((boss.status & 64) != 0) { // Boss is a flying ninja
					if (boss.status_counter == 600) {
						boss.vx = 0;
						boss.vy = 0;
						boss.set_status(1048576, current_time);
					} else {
						// circle_angle runs 0–718 over 300 ticks. The first half traces a circle
						// centred 160 px left of start_x and the second one 160 px right. Both
						// pass through the start point (angles 360 and 180), forming a
						// figure-eight.
						float circle_angle = boss.status_counter%300*720.0f/300.0f;
						float angle = MathHelper.ToRadians(circle_angle<360 ? 360-circle_angle : circle_angle-180);
						float oldx = boss.x;
						float oldy = boss.y;
						boss.x = boss.start_x + 160 * (circle_angle<360 ? -1 : 1) + 160*(float)Math.Cos(angle);
						boss.y = boss.start_y + 160*(float)Math.Sin(angle);
						// vx and vy record the actual displacement, because the position is set
						// absolutely here.
						boss.vx = boss.x - oldx;
						boss.vy = boss.y - oldy;
					}
				}
				if ((boss.status & 1048576) != 0) { // boss is shooting
					// Every 20 ticks two kunai are aimed at Akane from 40 px either side of the
					// boss, for a 300-tick volley.
					if (boss.status_counter%20 == 0) {
						for (i=0; i<2; i++) {
							float dx = boss.x + 80 * (i-0.5f);
							float dy = boss.y - 10;
							float angle = (float)Math.Atan2(akane.y-dy, akane.x-dx);
							GenerateEnemyKunai(dx, dy, (float)Math.Cos(angle)*4.0f, (float)Math.Sin(angle)*4.0f, current_time);
						}
					}
					if (boss.status_counter == 300) {
						boss.set_status(64, current_time);
					}
				}
			}
			if (isCollidingAgainstAkaneKunai(ref boss, out kunai) == true) {
				UpdateBoss_ProcessDamage(ref boss, ref kunai, current_time);
			}
			return true;
		}

		private bool UpdateHiromi(int id, long current_time) {
			Entity boss = entity[id];
			Entity akane = entity[0];
			boss.x += boss.vx;
			boss.y += boss.vy;
			boss.isLeftFacing = boss.vx <= 0.0f;
			Entity kunai;
			// Truncates hp to a quarter band: at full hp it is 4, and 12 of 20 hp gives 2.
			int stage = (int)(boss.hp*4.0f/boss.max_hp);
			if ((boss.status & 8192) != 0) { // Boss defeated
				UpdateEntityFalling(ref boss, current_time);
				boss.isLeftFacing = true;
				return true;
			} else {
				// When actual_stage is 0, the boss only drifts by its velocity.
				if (actual_stage == 0) {
					return true;
				}
				if ((boss.status & 1048576) != 0) {
					// The summon appears 128 px right of Akane on tile row 96, or 256 px further
					// left if the spot near there is solid. Band 0 gives a monk, 1 a shooter, 2 a
					// dog, and 3 or 4 a walker.
					if (boss.status_counter == 30) { // Call an enemy
						float x = akane.x + 128.0f;
						float y = 96*map.tile_size;
						if (isSolidTile(map.GetTileAtPositionPixel((int)x + 16, (int)y - 16)) == true) {
							x -= 256.0f;
						}
						if (stage == 0) { GenerateMonk(x, y, current_time, true); } else
						if (stage == 1) { GenerateShootingNinja(x, y, current_time, true); } else
						if (stage == 2) { GenerateDog(x, y, current_time, true); } else { GenerateWalkingNinja(x, y, current_time, true); }
					}
					if (boss.status_counter == 90) {
						boss.set_status(2097152, current_time);
						boss.vx = 2.0f;
					}
				}
				if ((boss.status & 2097152) != 0) {
					// Walk timing shrinks with damage: target is 50 ticks at band 4 and 10 at band
					// 0. The boss walks right until target, left until twice that, pauses 30 ticks
					// and then summons again.
					int target = 50 - ((4 - stage)*10);
					if (boss.status_counter>=target && boss.vx>0.0f) {
						boss.vx = -2.0f;
					}
					if (boss.status_counter>=(target<<1) && boss.vx != 0.0f) {
						boss.vx = 0;
					}
					if (boss.status_counter>=(target<<1) + 30) {
						boss.set_status(1048576, current_time);
					}
				}
			}
			if (isCollidingAgainstAkaneKunai(ref boss, out kunai) == true) {
				// The defeat cutscene starts on the hit that drops hp to zero or below, and the
				// boss is given a rightward drift.
				if (UpdateBoss_ProcessDamage(ref boss, ref kunai, current_time) == false) { // Boss has been defeated, start the cut-scene
					boss.vx = 2.0f;
					SetCutScene(2, current_time);
				}
			}
			return true;
		}

		private bool UpdateBoss_5(int id, long current_time) { // Boss 5 is Hiromi
			return UpdateHiromi(id, current_time);
		}
		#endregion

		#region UpdateMovingPlatform
		private void UpdateMovingPlatform(int id, long current_time) {
			Entity platform = entity[id];
			if (platform.vx != 0.0f) { // Horizontal platform
				// When within one step of end_x, the platform snaps there and swaps start and end,
				// so it ping-pongs.
				if (Math.Abs(platform.x - platform.end_x)<=Math.Abs(platform.vx)) { // Close from end point
					platform.vx *= -1.0f;
					platform.x = platform.end_x;
					platform.end_x = platform.start_x;
					platform.start_x = platform.x;
				}
				platform.x += platform.vx;
			}
			// Status 1024 makes a platform fall, accelerating by 0.15 up to 6 per frame, until it
			// passes end_y and is removed.
			if (platform.status == 1024) {
				platform.vy += 0.15f;
				if (platform.vy>6.0f) {
					platform.vy = 6.0f;
				}
				platform.y += platform.vy;
				if (platform.y>platform.end_y) { // Delete it when falls down
					platform.type = 0;
					return;
				}
			} else
			if (platform.vy != 0.0f) { // Vertical platform
				if (Math.Abs(platform.y - platform.end_y)<=Math.Abs(platform.vy)) { // Close from end point
					// Triggered platforms stop at their end point instead of reversing.
					if (platform.type != ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED) { // Only go back if it's not a falling platform
						platform.vy *= -1.0f;
						platform.y = platform.end_y;
						platform.end_y = platform.start_y;
						platform.start_y = platform.y;
					} else {
						platform.vy = 0.0f;
					}
				}
				platform.y += platform.vy;
			}
		}
		#endregion
		
		#region Line of Sight Functions
		// Return true if line of sight between two points is available
		private bool isLineOfSightAvailable(float x1, float y1, float x2, float y2) {
			// Walks the segment in tile-size steps, first by x and then by y, checking the tile at
			// each sample. Both passes go in ascending order after the endpoints are swapped. If
			// the x or y coordinates are equal, that pass's loop does not run, so there is no
			// division by zero. The far endpoint itself is never sampled.
			float x, y;
			float step = map.tile_size;
			float bx, by, cx, cy;
			if (x1 > x2) {
				bx = x2; by = y2;
				cx = x1; cy = y1;
			} else {
				bx = x1; by = y1;
				cx = x2; cy = y2;
			}
			for (x=bx; x<cx; x+=step) {
				if (isSolidTile(map.GetTileAtPositionPixel((int)x, (int)(by + (x-bx)/(cx-bx)*(cy-by)))) == true) {
					return false;
				}
			}
			if (y1 > y2) {
				bx = x2; by = y2;
				cx = x1; cy = y1;
			} else {
				bx = x1; by = y1;
				cx = x2; cy = y2;
			}
			for (y=by; y<cy; y+=step) {
				if (isSolidTile(map.GetTileAtPositionPixel((int)(bx + (y-by)/(cy-by)*(cx-bx)), (int)y)) == true) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The shooting ninja's and the monk's firing checks use this to see Akane.
		/// </summary>
		private bool isEntityVisible(ref Entity source, ref Entity target) {
			float k = (target.status & 256) != 0 ?  2.00f : 1.0f;
			// Rays go from the source's mid-height to the target's cbox_y1 and cbox_y2 levels;
			// either clear ray is enough. Squatting targets (status 256) use half those
			// offsets.
			return isLineOfSightAvailable(source.x, source.y + source.cbox_y1/2.0f, target.x, target.y + target.cbox_y1/k )
				|| isLineOfSightAvailable(source.x, source.y + source.cbox_y1/2.0f, target.x, target.y + target.cbox_y2/k );
		}
		#endregion
	}
}
