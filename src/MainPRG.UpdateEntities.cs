/*
 * Turns markers in the map's entity layer into live entities as they near the screen, runs the
 * per-frame update of the fixed entity array, and builds the kunai volleys for ninjutsu, the water
 * spray and the stage-completion save bits. UpdateEntities first spawns onscreen markers, then
 * advances every slot's status_counter and routes each slot by type to its updater, then runs
 * particles and water last with counter advancing turned off. Slot 0 is used as Akane throughout.
 */
using Microsoft.Xna.Framework;

namespace AkaneTheKunoichi
{
	public partial class MainPRG : Game
	{
		// entity status
		private const int ENTITY_STATUS_STANDING = 16;
		private const int ENTITY_STATUS_WALKING = 64;
		private const int ENTITY_STATUS_HIT = 4096;
		// bonus subtypes
		private const int BONUS_HEART = 4;
		// map tiles of the entities layer
		private const int ENEMY_NINJA_WALKING_ID = 80;
		private const int ENEMY_NINJA_SHOOTING_ID = 81;
		private const int ENEMY_MONK_ID = 82;
		private const int ENEMY_DOG_ID = 83;
		private const int STATIC_ENTITY_KIMONO_GOLD = 90;
		private const int STATIC_ENTITY_KIMONO_THRASH = 92;
		// ninjutsu
		private const int NINJUTSU_KUNAIBURST = 0;
		private const int NINJUTSU_RAIN = 1;
		private const int NINJUTSU_SNAKE = 2;

		/// <summary>
		/// Scans the whole entity layer each call. Every nonzero tile within two tiles of the
		/// screen has its mask cleared after the type checks, including ids that match no branch,
		/// so each marker is handled once.
		/// </summary>
		void GenerateIncomingEnemies(long current_time)
		{
			int x, y;
			int w = this.map.Width();
			int h = this.map.Height();
			for (x = 0; x < w; x++)
				for (y = 0; y < h; y++)
				{
					int type = this.map.GetTileAtPosition(x, y, MAP_LAYER_ENTITIES);
					if (type <= 0)
					{
						continue;
					}
					float entity_x = x * this.map.tile_size;
					// Entities are anchored at the tile's bottom edge, e.g. tile row 3 with a
					// 32-pixel tile gives y = 128.
					float entity_y = (y + 1) * this.map.tile_size;
					if (!this.isOnscreen(entity_x, entity_y, 2 * this.map.tile_size))
					{
						continue;
					}
					if (type == ENEMY_NINJA_WALKING_ID)
					{
						this.GenerateWalkingNinja(entity_x, entity_y, current_time, false);
					}
					if (type == ENEMY_NINJA_SHOOTING_ID)
					{
						this.GenerateShootingNinja(entity_x, entity_y, current_time, false);
					}
					if (type == ENEMY_MONK_ID)
					{
						this.GenerateMonk(entity_x, entity_y, current_time, false);
					}
					if (type == ENEMY_DOG_ID)
					{
						this.GenerateDog(entity_x, entity_y, current_time, false);
					}
					// Ids 90 to 92 become kimono subtypes 0 to 2, placed 16 right of and 24 above
					// the anchor.
					if (type >= STATIC_ENTITY_KIMONO_GOLD && type <= STATIC_ENTITY_KIMONO_THRASH)
					{
						this.GenerateEntityGeneric(
							ENTITY_TYPE_KIMONO_PIECE,
							type - STATIC_ENTITY_KIMONO_GOLD,
							entity_x + 16, entity_y - 24, 0, 0, id_kimono_piece, 24, 0,
							current_time);
					}
					// ok, remove the map tile
					this.map.SetMaskAtPosition(x, y, MAP_LAYER_ENTITIES, false);
				}
		}
		void UpdateStaticEntity(int id, long current_time)
		{
			Entity e = this.entity[id];
			UpdateEntityFalling(ref e, current_time);
		}
		void UpdateBonus(int id, long current_time)
		{
			Entity e = this.entity[id];
			if (e.subtype == BONUS_HEART)
			{
				UpdateEntityFloatingHearts(ref e, current_time);
			}
			else
			{
				UpdateEntityFalling(ref e, current_time);
			}
		}
		void GenerateWaterParticles(float x_base, float y_base, int type, int n, long current_time)
		{
			int i;
			for (i = 0; i < n; i++)
			{
				float angle, vx, vy, modulus, x, y;
				// The base angle lies from 225 degrees upward, which points up the screen because
				// screen y grows downward; subtypes 5 and 7 then tilt it by half a radian either
				// way.
				angle = MathHelper.ToRadians(this.Cx.Rand(90) + 225);
				if (type == 5)
				{
					angle -= 0.5f;
				}
				if (type == 7)
				{
					angle += 0.5f;
				}
				vx = (float) System.Math.Cos(angle);
				vy = (float) System.Math.Sin(angle);
				// Speed is 2.0 plus a random tenth-step bonus.
				modulus = this.Cx.Rand(10) / 10.0f + 2.0f;
				// water spawn
				x = x_base;
				// Subtypes 2 and 7 spawn 8 pixels left and subtypes 3 and 5 spawn 8 pixels right;
				// below subtype 4 the spray starts 12 above the base, otherwise 2 below.
				if (type == 2 || type == 7)
				{
					x -= 8;
				}
				if (type == 3 || type == 5)
				{
					x += 8;
				}
				y = y_base + (type < 4 ? -12 : 2);
				// create a particle
				this.GenerateEntityGeneric(
					ENTITY_TYPE_PARTICLE_WATER, 0,
					x + vx * 3, y + vy * 3,
					vx * modulus, vy * modulus,
					id_particle_water,
					12, 0,
					current_time + 400 + this.Cx.Rand(400));
			}
		}
		void UpdateWater(int id, long current_time)
		{
			Entity e = this.entity[id];
			// Subtypes 0, 4 and 6 never emit.
			switch (e.subtype)
			{
				case 0:
				case 4:
				case 6:
					return;
			}
			// check if onscreen
			if (this.isOnscreen(e.x, e.y, 64) == false)
			{
				return;
			}
			// The parity of status_counter makes emission alternate between 1 and 2 particles per
			// frame.
			this.GenerateWaterParticles(e.x, e.y, e.subtype, (e.status_counter % 2) + 1, current_time);
		}
		/// <summary>
		/// UpdateEntities passes false because it already advanced every counter earlier in the
		/// same frame.
		/// </summary>
		void UpdateEntities_Particles(long current_time, bool isUpdatingStatusCounter)
		{
			int i;
			for (i = 0; i < MAX_ENTITIES; i++)
			{
				Entity e = this.entity[i];
				switch (e.type)
				{
					case ENTITY_TYPE_PARTICLE_HIT:
					case ENTITY_TYPE_PARTICLE_SMOKE:
					case ENTITY_TYPE_PARTICLE_WATER:
					case ENTITY_TYPE_PARTICLE_SNOW:
						if (isUpdatingStatusCounter)
						{
							e.status_counter++;
						}
						UpdateParticle(i, current_time);
						break;
					case ENTITY_TYPE_WATER:
						if (isUpdatingStatusCounter)
						{
							e.status_counter++;
						}
						UpdateWater(i, current_time);
						break;
				}
			}
		}
		void UpdateEntities(long current_time)
		{
			int id;
			this.GenerateIncomingEnemies(current_time);
			// entities
			for (id = 0; id < MAX_ENTITIES; id++)
			{
				// Incremented for every slot before dispatch, empty ones included.
				this.entity[id].status_counter++;
				switch (this.entity[id].type)
				{
					case ENTITY_TYPE_AKANE:
						this.UpdateAkane(current_time);
						break;
					case ENTITY_TYPE_AKANE_KUNAI:
						this.UpdateAkaneKunai(id, current_time);
						break;
					case ENTITY_TYPE_AKANE_MANTLE:
						this.UpdateAkaneMantle(id, current_time);
						break;
					case ENTITY_TYPE_ENEMY_KUNAI:
						this.UpdateEnemyKunai(id, current_time);
						break;
					case ENTITY_TYPE_WALKING_NINJA:
					case ENTITY_TYPE_SHOOTING_NINJA:
					case ENTITY_TYPE_MONK:
					case ENTITY_TYPE_DOG:
					case ENTITY_TYPE_GORO:
					case ENTITY_TYPE_GEISHA:
						this.UpdateEnemyGeneric(id, current_time);
						break;
					case ENTITY_TYPE_MONK_HAT:
						this.UpdateEnemyMonkHat(id, current_time);
						break;
					case ENTITY_TYPE_STALACTITE:
						this.UpdateEnemyStalactite(id, current_time);
						break;
					case ENTITY_TYPE_SPIKES:
						this.UpdateEnemySpikes(id, current_time);
						break;
					case ENTITY_TYPE_BOSS:
						// Stage 0 is tested before the world, so it always uses the world 5 boss
						// routine; a world outside 1 to 5 leaves the boss without an update.
						if (this.actual_world == 5 || this.actual_stage == 0)
						{
							this.UpdateBoss_5(id, current_time);
						}
						else
							// boss fight 2-3
							if (this.actual_world == 2)
							{
								this.UpdateBoss_2(id, current_time);
							}
							else
								// boss fight 3-3
								if (this.actual_world == 3)
								{
									this.UpdateBoss_3(id, current_time);
								}
								else
									// boss fight 4-3
									if (this.actual_world == 4)
									{
										this.UpdateBoss_4(id, current_time);
									}
									else if (this.actual_world == 1)
									{
										this.UpdateBoss_1(id, current_time);
									}
						break;
					case ENTITY_TYPE_MOVING_PLATFORM_X:
					case ENTITY_TYPE_MOVING_PLATFORM_Y:
					case ENTITY_TYPE_MOVING_PLATFORM_FALLING:
					case ENTITY_TYPE_MOVING_PLATFORM_TRIGGERED:
						this.UpdateMovingPlatform(id, current_time);
						break;
					case ENTITY_TYPE_MANEKINEKO_FRAGMENT:
						this.UpdateManekinekoFragment(id, current_time);
						break;
					case ENTITY_TYPE_KIMONO_PIECE:
						this.UpdateStaticEntity(id, current_time);
						break;
					case ENTITY_TYPE_BONUS:
						this.UpdateBonus(id, current_time);
						break;
				}
			}
			// write water particles
			this.UpdateEntities_Particles(current_time, false);
		}
		// parameter vy can be positive
		int GenerateAkaneKunai_Single(float x, float y, float vx, float vy, int damage, long current_time)
		{
			// Returns -1 when the array is full; the ninjutsu loops ignore the result, so kunai
			// that find no slot are dropped.
			int id = this.FindFirstFreeEntity();
			if (id < 0)
			{
				return id;
			}
			Entity e = this.entity[id];
			// A zero vx faces right.
			e.isLeftFacing = (vx < 0 ? true : false);
			e.init(ENTITY_TYPE_AKANE_KUNAI, x, y, vx, vy, 32, 0, damage, -1);
			e.set_cbox(-16, -8, 16, 0);
			e.set_status(ENTITY_STATUS_WALKING, current_time);
			return id;
		}
		// calling subroutine GenerateAkaneKunai_Single() to generate the kunai of the selected ninjutsu
		void GenerateNinjutsu(long current_time)
		{
			float i, j, vx, vy, modulus;
			Entity p = this.entity[0];
			// Sliding down a wall (status 2048) flips her facing for the snake pattern.
			bool my_left = (p.isLeftFacing ^ !((p.status & 2048) == 0));
			modulus = 15f;
			// NINJUTSU_KUNAIBURST
			if (this.ninjutsu_selected == NINJUTSU_KUNAIBURST)
			{
				// The step is 2π/64, so about 64 kunai ring a point 24 above Akane at radius 32;
				// start times are staggered by up to about 628 ms around the circle.
				for (i = 0; i < System.Math.PI * 2; i += 0.09817477f)
				{
					vx = (float) System.Math.Cos(i);
					vy = (float) System.Math.Sin(i);
					this.GenerateAkaneKunai_Single(p.x + vx * 32, p.y - 24 + vy * 32, vx * modulus, vy * modulus, 5, current_time + (long) (i * 100));
				}
				return;
			}
			// NINJUTSU_RAIN
			if (this.ninjutsu_selected == NINJUTSU_RAIN)
			{
				// 60 kunai, one every 16 pixels across a 960-pixel span centred on the camera,
				// start 135 above the camera centre and fall at speed 15.
				for (i = 0; i < 960; i += 16)
				{
					this.GenerateAkaneKunai_Single(this.Update2dCamera_cx + i - 480.0f, this.Update2dCamera_cy - 135, 0, modulus, 5, current_time + (long) (i));
				}
				return;
			}
			// NINJUTSU_SNAKE
			if (this.ninjutsu_selected == NINJUTSU_SNAKE)
			{
				// 8 rows (j = 0 to 56) times 4 columns (i = 0, 24, 48, 72) give 32 weaker kunai;
				// each row is shifted sideways by 32·sin(j/20), which makes the wavy column.
				for (j = 0; j < 64; j += 8)
				{
					for (i = 0; i < 96; i += 24)
					{
						this.GenerateAkaneKunai_Single(
							p.x + (i + (float) System.Math.Sin(j / 20.0f) * 32) * (my_left ? -1 : 1), p.y - j,
							(my_left ? -modulus : modulus), 0, 2, current_time + (long) (i + j) * 5);
					}
				}
			}
		}
		// marks the current stage as completed, together with the kimono pieces taken
		void SetLevelCompletedOnSave()
		{
			int i;
			// Bit 0x10 marks the stage done, and bit i is set for each kimono piece i taken.
			byte mask = 0x10;
			for (i = 0; i < this.isKimonoPieceTaken.Length; i++)
			{
				mask |= (byte) (this.isKimonoPieceTaken[i] ? 1 << i : 0);
			}
			// One save byte per stage, at index world·8 + stage − 1; world 1, stage 2 gives byte
			// 9.
			this.saved_data_bytes[this.actual_world * 8 + this.actual_stage - 1] |= mask;
		}
		/// <summary>
		/// Applies to every entity of the type; a zero speed also sets right facing.
		/// </summary>
		void UpdateCutScene_SetEntitiesSpeed(int type, float vx)
		{
			int i;
			for (i = 0; i < MAX_ENTITIES; i++)
			{
				Entity e = this.entity[i];
				if (e.type == type)
				{
					e.vx = vx;
					e.isLeftFacing = vx < 0;
				}
			}
		}
		void RemoveEntities(int type)
		{
			int i;
			for (i = 0; i < MAX_ENTITIES; i++)
			{
				Entity e = this.entity[i];
				if (e.type == type)
				{
					// Type 0 matches no case in UpdateEntities, so the slot stops updating.
					e.type = 0;
				}
			}
		}
	}
}
