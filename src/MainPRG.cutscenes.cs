using Microsoft.Xna.Framework;

namespace AkaneTheKunoichi
{
	public partial class MainPRG : Game
	{
		// -- cut scene on first boss fight for menu -----------------------
		bool UpdateCutScene_1_0_1(bool isUpdatingCamera, long current_time)
		{
			Entity goro = null, hiromi = null, p;
			p = this.entity[0];
			//
			float delta;
			int id, i;
			float tile_size = this.map.tile_size;
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_GORO);
			if (id >= 0)
			{
				goro = this.entity[id];
			}
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				hiromi = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				// Before frame 1500 the camera follows Goro. From then on it tracks Akane or fixed
				// positions, so it never needs hiromi.
				Entity sel = goro;
				// move the camera to handle the scene
				if (this.game_phase_counter == 0)
				{
					this.Update2dCamera_cx = 40 * tile_size;
					this.Update2dCamera_s = 1f;
				}
				else if (this.game_phase_counter < 480)
				{
					// delta runs from 0 to 100 over 480 frames. It is the blend percentage,
					// zooming from 3x to 2x.
					delta = (this.game_phase_counter * 100) / 480.0f;
					this.Update2dCamera_CutScene_vector.Z = this.blend(3.0f, 2.0f, delta);
					this.Update2dCamera_CutScene_vector.X = sel.x + ((10 / this.Update2dCamera_CutScene_vector.Z) * tile_size);
				}
				else if (this.game_phase_counter < 900)
				{
					delta = ((this.game_phase_counter - 480) * 100) / 420.0f;
					this.Update2dCamera_CutScene_vector.Z = this.blend(2.0f, 1.5f, delta);
					this.Update2dCamera_CutScene_vector.X = sel.x - 2 * this.Update2dCamera_CutScene_vector.Z * tile_size;
				}
				else if (this.game_phase_counter < 1600)
				{
					// Holds the 1.5x zoom until frame 1100, then eases to 1x over the next 100
					// frames.
					delta = this.Cx.Clamp(this.game_phase_counter - 1100, 0, 100);
					this.Update2dCamera_CutScene_vector.Z = this.blend(1.5f, 1.0f, delta);
					// camera follow
					delta = this.Cx.Clamp((this.game_phase_counter - 1300) / 2.0f, 0, 100);
					this.Update2dCamera_CutScene_vector.X = p.x - this.blend(0, 4, delta) * tile_size;
				}
				else if (this.game_phase_counter < 8000)
				{
					if (this.game_phase_counter < 2350)
					{
						delta = this.Cx.Clamp((this.game_phase_counter - 1800) / 2.0f, 0, 100);
						this.Update2dCamera_CutScene_vector.Z = this.blend(1.0f, 1.5f, delta);
					}
					else
					{
						delta = this.Cx.Clamp((this.game_phase_counter - 2350) * 2, 0, 100);
						this.Update2dCamera_CutScene_vector.Z = this.blend(1.5f, 1.0f, delta);
					}
					// move
					this.Update2dCamera_CutScene_vector.X = 1900 + this.blend(-4, 9, MathHelper.Min(100, (this.game_phase_counter - 1600))) * tile_size;
				}
				return true;
			}
			// SCENE -------------------------------------------------------
			if (this.game_phase_counter == 1)
			{
				this.sound.SetVolumeMusicTarget(1f);
				this.UpdateCutScene_1_0_1_start_quitting_counter = -1;
				p.x = 112;
				p.y = 512;
				// generate Goro
				goro = this.entity[this.GenerateEnemyGeneric(ENTITY_TYPE_GORO, id_goro, p.x + (18 * tile_size), p.y, current_time, false)];
				goro.set_status(ENTITY_STATUS_WALKING, current_time);
				goro.vx = 1;
				goro.vy = 0;
				goro.isLeftFacing = false;
				// generate the geishas
				for (i = 0; i < 5; i++)
				{
					// Geishas line up behind Goro between 6.5 and 9.3 tiles back. start_x is also
					// shifted back 23 px per index.
					Entity e = this.entity[this.GenerateEnemyGeneric(ENTITY_TYPE_GEISHA, id_girl_kimono, goro.x + (((5 - i) * 0.7f) - 10) * tile_size, p.y, current_time, false)];
					e.start_x -= i * 23;
					e.set_status(ENTITY_STATUS_WALKING, current_time);
					e.vy = 0;
				}
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_GEISHA, 1);
				// set Akane
				p.set_status(ENTITY_STATUS_WALKING, current_time);
				p.vx = 1;
				p.vy = 0;
				p.isLeftFacing = false;
			}
			if (this.game_phase_counter < 200)
			{
				// Fades in from a full flash over the first 200 frames.
				this.flash_request = (200 - this.game_phase_counter) / 200.0f;
			}
			// generate random hearts
			if (this.game_phase_counter > 480 && this.game_phase_counter < 900)
			{
				if (this.game_phase_counter % 40 == 0)
				{
					this.GenerateFloatingHearts(goro.x - (this.Cx.Rand(4) + 6) * tile_size, p.y - 80, current_time);
				}
			}
			// hearts around Akane
			if (this.game_phase_counter > 930 && this.game_phase_counter < 1500)
			{
				if (this.game_phase_counter % 20 == 0)
				{
					this.GenerateFloatingHearts(p.x, p.y - 80, current_time);
				}
			}
			// geishas stop on 1300
			if (this.game_phase_counter == 1300)
			{
				goro.vx = 0;
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_GEISHA, 0);
			}
			// Akane waits and starts walking on 1360
			if (this.game_phase_counter == 1360)
			{
				p.vx = 3;
			}
			// stop Akane, generate enemies on 1500
			if (this.game_phase_counter == 1500)
			{
				p.vx = 0;
				p.start_x = p.x;
				float x = goro.x + 12 * tile_size;
				// boss fight
				hiromi = this.entity[this.GenerateEnemyGeneric(ENTITY_TYPE_BOSS, id_hiromi, x, p.y, current_time, false)];
				hiromi.set_status(ENTITY_STATUS_WALKING, current_time);
				hiromi.vx = 0;
				hiromi.vy = 0;
				hiromi.isLeftFacing = true;
				// guards (the first is a ninja)
				Entity guard = this.entity[this.GenerateShootingNinja(x + 3 * tile_size, p.y, current_time, false)];
				guard.set_status(ENTITY_STATUS_WALKING, current_time);
				guard.vx = 0;
				for (i = 0; i < 3; i++)
				{
					guard = this.entity[this.GenerateWalkingNinja(x + ((i == 2 ? 6 : 5) + i) * tile_size, p.y, current_time, false)];
					guard.set_status(ENTITY_STATUS_WALKING, current_time);
					guard.vx = 0;
				}
			}
			if (this.game_phase_counter == 1550)
			{
				// geishas go away
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_GEISHA, -3);
			}
			if (this.game_phase_counter == 1700)
			{
				this.RemoveEntities(ENTITY_TYPE_GEISHA);
			}
			//  at 1830 hiromi move & 1860 akane move
			if (this.game_phase_counter == 1830)
			{
				hiromi.vx = -1;
			}
			if (this.game_phase_counter == 1860)
			{
				p.vx = 3;
			}
			if (this.game_phase_counter == 1900)
			{
				hiromi.vx = 0;
			}
			if (this.game_phase_counter == 1920)
			{
				p.vx = 0;
				p.start_x = p.x;
			}
			// hiromi shoots
			if (this.game_phase_counter == 1940)
			{
				hiromi.set_status(1048576, current_time); // Hiromi attack
			}
			// Holding status_counter at 89 freezes Hiromi's attack animation on that frame until
			// the status changes.
			if (this.game_phase_counter > 1940 && hiromi.status_counter == 89)
			{
				hiromi.status_counter--;
			}
			// the shooting ninja steps forward
			if (this.game_phase_counter >= 2000 && this.game_phase_counter < 2080)
			{
				// Assumes the shooting ninja spawned on frame 1500 still exists. GetUniqueEntityId
				// returns −1 when there is none.
				this.entity[this.GetUniqueEntityId(ENTITY_TYPE_SHOOTING_NINJA)].x += -3;
			}
			if (this.game_phase_counter == 2080)
			{
				Entity ninja = this.entity[this.GetUniqueEntityId(ENTITY_TYPE_SHOOTING_NINJA)];
				ninja.vx = 0;
				ninja.firing_start_time = current_time;
				ninja.isShotGenerated = false;
			}
			// the kunai hits Akane
			if (this.game_phase_counter > 2120 && this.game_phase_counter < 2350)
			{
				Entity enemy_kunai = this.entity[this.GetUniqueEntityId(ENTITY_TYPE_ENEMY_KUNAI)];
				if (Entity.areColliding(ref enemy_kunai, ref p))
				{
					enemy_kunai.type = ENTITY_TYPE_NULL;
					p.set_status(ENTITY_STATUS_HIT, current_time);
					p.vx = -3;
					p.vy = -3;
					// The jump skips the rest of the hit window so the collision cannot fire a
					// second time.
					this.game_phase_counter = 2350; // skip to ManekiNeko
				}
			}
			// the ninjas walk back
			if (this.game_phase_counter == 2450)
			{
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_WALKING_NINJA, -3.5f);
				goro.isLeftFacing = true;
			}
			if (this.game_phase_counter == 2624)
			{
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_WALKING_NINJA, 0);
			}
			// ninjas go on 2650
			if (this.game_phase_counter == 2650)
			{
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_WALKING_NINJA, 3);
			}
			// Goro goes on 2650
			if (this.game_phase_counter == 2650)
			{
				goro.vx = 3;
				// Jumps straight to 2900, skipping the frames in between. Both 2650 blocks above
				// run before this jump.
				this.game_phase_counter = 2900;
			}
			//
			if (this.game_phase_counter == 3100) // Hiromi goes away
			{
				hiromi.set_status(ENTITY_STATUS_WALKING, current_time);
				hiromi.vx = 2;
				hiromi.isLeftFacing = false;
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_SHOOTING_NINJA, 2);
				this.SetTrophyWin(0, current_time);
			}
			if (this.game_phase_counter == 3190) // akane goes away
			{
				p.vx = 3.7f;
				this.UpdateCutScene_SetEntitiesSpeed(ENTITY_TYPE_WALKING_NINJA, 0);
			}
			// After frame 200 the player can skip the scene with act 5. Once the quit countdown
			// starts it is never restarted.
			if (this.game_phase_counter == 3350 || (this.game_phase_counter > 200 && this.isActActivated(ACT_OK, true)))
			{
				if (this.UpdateCutScene_1_0_1_start_quitting_counter < 0)
				{
					this.UpdateCutScene_1_0_1_start_quitting_counter = 0;
				}
			}
			if (this.UpdateCutScene_1_0_1_start_quitting_counter >= 0)
			{
				this.flash_request = this.UpdateCutScene_1_0_1_start_quitting_counter / 200.0f;
				// Music fades out over 100 frames while the flash builds over 200. At 200 frames
				// the counter jumps to 8000 and the scene ends.
				this.sound.SetVolumeMusic(System.Math.Max(0.0f, (100 - this.UpdateCutScene_1_0_1_start_quitting_counter) / 100.0f));
				this.UpdateCutScene_1_0_1_start_quitting_counter++;
				if (this.UpdateCutScene_1_0_1_start_quitting_counter == 200)
				{
					this.game_phase_counter = 8000;
				}
			}
			// skip scene because is not required to start the first game
			if (game_phase_counter == 8000)
			{
				return false;
			}
			// Update entities during the scene
			this.UpdateEntities(current_time);
			// Update Kimono
			if (this.game_phase_counter > 2350 && this.game_phase_counter < 3190)
			{
				// This only happens after the kunai knockdown. When Akane is back in the walking
				// status she is stopped and switched to the later statuses.
				if (p.status == ENTITY_STATUS_WALKING)
				{
					p.vx = 0;
					if (this.game_phase_counter < 3000)
					{
						p.set_status(8192, current_time);
					}
					else
					{
						p.set_status(256, current_time - 200);
					}
				}
			}
			return true;
		}

		// -- cut scene on map 1-2-1 grab mantle ---------------------------
		bool UpdateCutScene_1_2_1(bool isUpdatingCamera, long current_time)
		{
			Entity p = this.entity[0], e;
			if (isUpdatingCamera)
			{
				return true;
			}
			// walk to the infernal stones
			if (this.game_phase_counter < 120)
			{
				p.vx = 3;
				p.set_status(ENTITY_STATUS_WALKING, current_time);
			}
			else
				if (this.game_phase_counter == 120)
				{
					p.vx = 0;
					p.set_status(ENTITY_STATUS_STANDING, current_time);
				}
			// Akane moves here by hand because this scene never calls UpdateEntities.
			p.x += p.vx;
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			if (this.game_phase_counter > 120 && this.game_phase_counter < 190)
			{
				// Toggles every 5 frames, so the two tile groups blink out of phase.
				bool isToBeDeleted = this.game_phase_counter / 5 % 2 == 0;
				int x, ymin, xmin, i1;
				x = 50;
				ymin = 106 - 3;
				xmin = x - 1;
				// vertical vortex removes
				for (; xmin <= x + 1; xmin++)
				{
					for (i1 = ymin; i1 <= ymin + 2; i1++)
					{
						this.map.SetMaskAtPosition(xmin, i1, 0, !isToBeDeleted);
					}
				}
				xmin = x + 1;
				// horizontal vortex shows
				for (i1 = 106; i1 <= 107; i1++)
				{
					for (x = xmin; x <= xmin + 12; x++)
					{
						this.map.SetMaskAtPosition(x, i1, 0, isToBeDeleted);
					}
				}
			}
			// start the triggered platforms and end the scene
			if (game_phase_counter == 190)
			{
				int i;
				for (i = 0; i < MAX_ENTITIES; i++)
				{
					e = this.entity[i];
					if (e.type == ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED)
					{
						e.vy = -0.5f;
						// Triggered platforms rise at 0.5 px per update until they reach tile row
						// 6.
						e.end_y = 6 * this.map.tile_size;
						e.set_status(ENTITY_STATUS_WALKING, current_time);
					}
				}
				return false;
			}
			return true;
		}

		// return the id of the entity where type == entity_type,
		// -1 otherwise
		int GetUniqueEntityId(int type)
		{
			int i;
			for (i = 0; i < MAX_ENTITIES; i++)
			{
				if (this.entity[i].type == type)
				{
					return i;
				}
			}
			return -1;
		}

		// -- cut scene on stage 1-3, boss fight ------
		bool UpdateCutScene_1_3_1(bool isUpdatingCamera, long current_time)
		{
			int id;
			Entity boss = null;
			Entity p = this.entity[0];
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				boss = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				// Centres the camera between Akane and the boss. This assumes the boss spawned on
				// frame 1 still exists.
				if (this.game_phase_counter > 110 && this.game_phase_counter < 290)
				{
					this.Update2dCamera_CutScene_vector.X = (boss.x + p.x) / 2;
				}
				return true;
			}
			//-----------------------------------------------------------
			if (this.game_phase_counter == 1)
			{
				// start scene, generate the boss
				id = this.GenerateEnemyGeneric(
					ENTITY_TYPE_BOSS, id_enemy_boss,
					p.x - 400, p.y - 600,
					current_time, false);
				boss = this.entity[id];
				boss.set_cbox(-34, -280, 34, 0);
				boss.max_hp = 140;
				boss.hp = boss.max_hp;
				boss.vx = 2;
				boss.subtype = 1;
				// akane stands still
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
			}
			if (this.game_phase_counter == 30)
			{
				this.ActivateScreenShake(10);
				int i;
				for (i = 0; i < 2; i++)
				{
					this.sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
				}
			}
			if (this.game_phase_counter == 90)
			{
				this.ActivateScreenShake(20);
				int i;
				for (i = 0; i < 4; i++)
				{
					this.sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
				}
			}

			// Akane turns
			if (this.game_phase_counter == 110)
			{
				p.isLeftFacing = true;
			}
			// boss fight
			if (this.game_phase_counter > 110 && this.game_phase_counter < 300)
			{
				// UpdateBoss_1 returning false ends the fight early and skips to frame 300.
				if (this.UpdateBoss_1(id, current_time) == false)
				{
					int i;
					for (i = 0; i < 4; i++)
					{
						this.sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
					}
					this.game_phase_counter = 300;
				}
			}
			if (game_phase_counter == 390)
			{
				this.SetInfoText(this.language.Item(27), current_time, 2000, false);
				p.isLeftFacing = false;
			}
			if (this.game_phase_counter == 450)
			{
				return false;
			}
			// Update entities during the scene
			int i2;
			// Only falling fragments are animated here. All other entities stay frozen for the
			// scene.
			for (i2 = 0; i2 < MAX_ENTITIES; i2++)
			{
				if (this.entity[i2].type == ENTITY_TYPE_MANEKINEKO_FRAGMENT)
				{
					this.UpdateManekinekoFragment(i2, current_time);
				}
			}
			return true;
		}
		// scene 2 jump on boss fight
		bool UpdateCutScene_1_3_2(bool isUpdatingCamera, long current_time)
		{
			int id;
			Entity boss = null;
			Entity p = this.entity[0];
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				boss = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				if (this.game_phase_counter > 310 && this.game_phase_counter < 500)
				{
					this.Update2dCamera_CutScene_vector.X = (boss.x + p.x) / 2;
				}
				return true;
			}
			//-----------------------------------------------------------
			// at 00:00 Hiromi falls from roof
			if (this.game_phase_counter == 1)
			{
				boss = this.entity[id];
				boss.vx = 0;
				boss.vy = 0;
				// Akane jumps
				p.set_status(ENTITY_STATUS_WALKING, current_time);
				p.vx = 3;
				p.vy = 0;
			}
			// -- Akane jumps later
			if (this.game_phase_counter < 260)
			{
				this.UpdateCutScene_AkaneFallAndWalking(current_time);
			}
			if (this.game_phase_counter == 260)
			{
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
			}
			// restore Hiromi on 310
			if (this.game_phase_counter == 310)
			{
				// Places the boss 20 tiles before the right edge of the map and 600 px above
				// Akane.
				boss.x = (this.map.Width() - 20) * this.map.tile_size;
				boss.y = p.y - 600;
			}
			if (this.game_phase_counter > 310 && this.game_phase_counter < 500)
			{
				if (this.UpdateBoss_1(id, current_time) == false)
				{
					int i;
					for (i = 0; i < 4; i++)
					{
						this.sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
					}
					this.game_phase_counter = 500;
				}
			}
			if (this.game_phase_counter == 600)
			{
				boss.set_status(1048576, current_time);
				boss.vx = 0;
				return false;
			}
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			return true;
		}

		// scene 3
		bool UpdateCutScene_1_3_3(bool isUpdatingCamera, long current_time)
		{
			Entity p = this.entity[0];
			if (isUpdatingCamera)
			{
				return true;
			}
			//
			if (this.game_phase_counter == 1)
			{
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
				p.vy = 0;
				p.x = 244 * this.map.tile_size;
				p.y = 26 * this.map.tile_size;
			}
			if (this.game_phase_counter < 200)
			{
				this.flash_request = (200 - this.game_phase_counter) / 200.0f;
			}
			if (this.game_phase_counter > 250 && this.game_phase_counter <= 350)
			{
				bool isToBeDeleted = this.game_phase_counter / 5 % 2 == 0;
				int i, i1, x, y;
				x = 245;
				y = 23;
				for (i = x; i <= x + 2; i++)
				{
					for (i1 = y; i1 <= y + 2; i1++)
					{
						this.map.SetMaskAtPosition(i, i1, 0, !isToBeDeleted);
					}
				}
			}
			if (game_phase_counter == 350)
			{
				return false;
			}
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			return true;
		}

		// just a function to update the walking of Akane during jump scene on all stages
		void UpdateCutScene_AkaneFallAndWalking(long current_time)
		{
			Entity p = this.entity[0];
			p.x += p.vx;
			if (p.status == ENTITY_STATUS_HIT)
			{
				// After 300 ms in the hit status, Akane gets 180 frames of flicker and is
				// switched to the airborne status.
				if (current_time - p.start_time > 300)
				{
					p.flickering_counter = 180;
					p.set_status(1024, current_time);
				}
			}
			else
			{
				if (this.isEntityFalling(ref p, 0))
				{
					p.set_status(1024, current_time);
					p.vy += GRAVITY;
					if (p.vy > MAX_GRAVITY)
					{
						p.vy = MAX_GRAVITY;
					}
				}
				else
				{
					p.set_status(ENTITY_STATUS_WALKING, current_time);
					p.vy = 0;
					// Steps up until she is airborne, then back down 1 px, so she rests exactly on
					// the surface.
					while (!this.isEntityFalling(ref p, 0))
					{
						p.y--;
					}
					p.y++;
				}
			}
			p.y += p.vy;
		}

		// scene jump on boss 2-3
		bool UpdateCutScene_2_3_1(bool isUpdatingCamera, long current_time)
		{
			int id;
			Entity boss = null;
			Entity p = this.entity[0];
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				boss = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				return true;
			}
			//-----------------------------------------------------------
			if (this.game_phase_counter == 1)
			{
				// Akane jumps
				p.set_status(ENTITY_STATUS_WALKING, current_time);
				p.vx = 3;
				p.vy = 0;
			}
			// -- Akane jumps later
			if (this.game_phase_counter < 260)
			{
				this.UpdateCutScene_AkaneFallAndWalking(current_time);
			}
			if (this.game_phase_counter == 260)
			{
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
			}
			if (this.game_phase_counter == 310)
			{
				// start scene, generate the boss
				id = this.GenerateEnemyGeneric(
					ENTITY_TYPE_BOSS, id_enemy_boss,
					p.x + 600, p.y,
					current_time, false);
				boss = this.entity[id];
				boss.set_cbox(-32, -180, 32, 0);
				boss.max_hp = 90;
				boss.hp = boss.max_hp;
				boss.vx = 0;
				boss.vy = 0;
				boss.subtype = 1;
				boss.set_status(ENTITY_STATUS_WALKING, current_time);
			}
			if (this.game_phase_counter > 310 && game_phase_counter < 630)
			{
				// The counter is advanced here because UpdateEntities is not called during this
				// scene.
				boss.status_counter++;
				UpdateBoss_2(id, current_time);
			}
			if (this.game_phase_counter == 780)
			{
				boss.set_status(ENTITY_STATUS_WALKING, current_time);
				boss.vx = 0;
				return false;
			}
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			return true;
		}

		// scene boss 3-3
		bool UpdateCutScene_3_3_1(bool isUpdatingCamera, long current_time)
		{
			int id;
			Entity boss = null;
			Entity p = this.entity[0];
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				boss = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				if (this.game_phase_counter > 260 && this.game_phase_counter < 720)
				{
					this.Update2dCamera_CutScene_vector.X = p.x + 300;
				}
				return true;
			}
			//-----------------------------------------------------------
			if (this.game_phase_counter == 1)
			{
				// Akane jumps
				p.set_status(ENTITY_STATUS_WALKING, current_time);
				p.vx = 3;
				p.vy = 0;
			}
			// Akane falls, uptdate x, y
			if (this.game_phase_counter < 100)
			{
				this.UpdateCutScene_AkaneFallAndWalking(current_time);
			}
			// Akane stops walking just after she falls
			if (this.game_phase_counter == 100)
			{
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
			}
			// masked sign awaiting
			if (this.game_phase_counter >= 130 && this.game_phase_counter < 160)
			{
				int x, y;
				bool isToBeDeleted = this.game_phase_counter / 5 % 2 == 0;
				for (x = 40; x <= 42; x++)
				{
					for (y = 50; y <= 52; y++)
					{
						this.map.SetMaskAtPosition(x, y, 0, !isToBeDeleted);
					}
				}
			}
			// generate the boss fall
			if (this.game_phase_counter == 260)
			{
				id = this.GenerateEnemyGeneric(
					ENTITY_TYPE_BOSS, id_enemy_boss,
					p.x + 300, p.y - 200,
					current_time, false);
				boss = this.entity[id];
				boss.set_cbox(-70, -200, 70, 0);
				boss.max_hp = 150;
				boss.hp = boss.max_hp;
				boss.vx = 0;
				boss.vy = 0.1f;
				boss.subtype = 1;
				boss.set_status(128, current_time);
			}
			if (this.game_phase_counter > 260 && this.game_phase_counter < 310)
			{
				// Alternating between 1600 and 300 px ahead makes the boss flicker in and out of
				// view for 50 frames before the fight.
				boss.x = p.x + (this.game_phase_counter % 2 == 0 ? 1600 : 300);
			}
			// boss fight
			if (this.game_phase_counter > 310 && game_phase_counter < 630)
			{
				if (this.UpdateBoss_3(id, current_time) == false)
				{
					boss.vy = 0;
					int i1;
					for (i1 = 0; i1 < 4; i1++)
					{
						this.sound.PlaySoundFX(id_enemy_bounce_B_sound, false);
					}
					this.game_phase_counter = 630;
				}
			}

			if (this.game_phase_counter == 780)
			{
				return false;
			}
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			return true;
		}

		// scene boss 4-3
		bool UpdateCutScene_4_3_1(bool isUpdatingCamera, long current_time)
		{
			int id;
			Entity boss = null;
			Entity p = this.entity[0];
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				boss = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				return true;
			}
			//-----------------------------------------------------------
			if (game_phase_counter == 1)
			{
				// Akane jumps
				p.set_status(ENTITY_STATUS_WALKING, current_time);
				p.vx = 3;
				p.vy = 0;
			}
			// Akane falls, uptdate x, y
			if (this.game_phase_counter < 200)
			{
				this.UpdateCutScene_AkaneFallAndWalking(current_time);
			}
			// Akane stops walking just after she falls
			if (this.game_phase_counter == 200)
			{
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
			}
			if (this.game_phase_counter == 360)
			{
				// Oniwaban 4
				id = this.GenerateEnemyGeneric(
					ENTITY_TYPE_BOSS, id_enemy_boss,
					p.x + 0, p.y - 250,
					current_time, false);
				boss = this.entity[id];
				boss.set_cbox(-90, -90, 90, 90);
				boss.max_hp = 150;
				boss.hp = boss.max_hp;
				boss.vx = 0;
				boss.vy = 0;
				boss.subtype = 1;
				boss.set_status(32, current_time);
			}
			if (this.game_phase_counter >= 360 && game_phase_counter < 520)
			{
				// Holds the boss animation at frame 0 until phase 420, then advances it one per
				// frame up to 99.
				boss.status_counter = System.Math.Max(0, this.game_phase_counter - 420);
			}
			if (this.game_phase_counter == 600)
			{
				boss.set_status(ENTITY_STATUS_WALKING, current_time);
			}

			if (this.game_phase_counter == 680)
			{
				return false;
			}
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			return true;
		}

		// scene boss 5-3
		bool UpdateCutScene_5_3_1(bool isUpdatingCamera, long current_time)
		{
			int id;
			Entity boss = null;
			Entity p = this.entity[0];
			// set pointers to entities
			id = this.GetUniqueEntityId(ENTITY_TYPE_BOSS);
			if (id >= 0)
			{
				boss = this.entity[id];
			}
			// CAMERA SECTION ------------------------------------------
			if (isUpdatingCamera)
			{
				return true;
			}
			//-----------------------------------------------------------
			if (this.game_phase_counter == 1)
			{
				// Akane jumps
				p.set_status(ENTITY_STATUS_WALKING, current_time);
				p.vx = 3;
				p.vy = 0;
			}
			// Akane falls, uptdate x, y
			if (this.game_phase_counter < 200)
			{
				this.UpdateCutScene_AkaneFallAndWalking(current_time);
			}
			// Akane stops walking just after she falls
			if (this.game_phase_counter == 200)
			{
				p.set_status(ENTITY_STATUS_STANDING, current_time);
				p.vx = 0;
			}
			if (this.game_phase_counter == 360)
			{
				// generate new boss
				id = this.GenerateEnemyGeneric(
					ENTITY_TYPE_BOSS, id_hiromi,
					52 * this.map.tile_size, 89 * this.map.tile_size,
					current_time, false);
				boss = this.entity[id];
				boss.set_cbox(-14, -60, 14, 0);
				boss.max_hp = 40;
				boss.hp = boss.max_hp;
				boss.vx = -1;
				boss.vy = 0;
				boss.subtype = 1;
				boss.set_status(ENTITY_STATUS_WALKING, current_time);
			}
			if (this.game_phase_counter == 480)
			{
				boss.vx = 0;
			}
			if (this.game_phase_counter == 540)
			{
				boss.vx = -2;
			}
			// The counter is advanced by hand for the same reason as in scene 2-3.
			if (this.game_phase_counter > 360 && game_phase_counter < 640)
			{
				boss.status_counter++;
				UpdateBoss_5(id, current_time);
			}
			if (this.game_phase_counter == 700)
			{
				boss.set_status(1048576, current_time);
				boss.vx = 0;
				return false;
			}
			// if you are on the right place, show hints
			this.UpdateAkaneMantleAll(current_time);
			return true;
		}
	}
}
