/*
 * Entity is a plain data record for one game object: position, velocity, health, a status with its
 * start time, and a collision box stored as offsets from (x, y). init refills most per-use fields
 * so a reused slot starts clean, set_status restarts the status clock, and areColliding tests
 * whether two boxes overlap in world space.
 */
namespace AkaneTheKunoichi
{
    /// <summary>
    /// A pooled game object: MainPRG keeps MAX_ENTITIES of them and reuses a slot whose type is
    /// ENTITY_TYPE_NULL. The collision box is relative to (x, y).
    /// </summary>
    public class Entity
    {
        public const int SUBTYPE_GORO_BLOCK_THE_PATH = 1;

        public int type;
        public int subtype;
        public int status;
        public int status_counter;
        public float x;
        public float y;
        public float vx;
        public float vy;
        public float start_x;
        public float start_y;
        public float end_x;
        public float end_y;
        public float drift_vx;
        public int bob_id;
        public int hp;
        public int max_hp;
        public int damage;
        public int father;
        public long start_time;
        public long firing_start_time;
        public int flickering_counter;
        public bool isLeftFacing;
        public bool isShotGenerated;
        public int cbox_x1;
        public int cbox_y1;
        public int cbox_x2;
        public int cbox_y2;
        private bool isColliding;

        /// <summary>
        /// isLeftFacing is left as the caller set it just before.
        /// </summary>
        public void init(int type, float x, float y, float vx, float vy, int bob_id, int hp, int damage, int father)
        {
            this.type = type;
            // The spawn point is kept in start_x/start_y, and max_hp is set to the starting hp.
            this.x = start_x = x;
            this.y = start_y = y;
            this.vx = vx;
            this.vy = vy;
            this.bob_id = bob_id;
            this.hp = max_hp = hp;
            this.damage = damage;
            this.father = father;
            subtype = 0;
            drift_vx = 0;
            flickering_counter = 0;
            // -1 means no firing time has been recorded yet.
            firing_start_time = -1;
            isShotGenerated = false;
            // Collision is switched back on, so a reused slot never keeps a disabled state from
            // its previous object.
            isColliding = true;
        }

        public void set_cbox(int x1, int y1, int x2, int y2)
        {
            cbox_x1 = x1;
            cbox_y1 = y1;
            cbox_x2 = x2;
            cbox_y2 = y2;
        }

        public void set_status(int status, long time)
        {
            this.status = status;
            // start_time lets callers measure how long the entity has been in this status.
            start_time = time;
            status_counter = 0;
        }

        public void enable_collision() { isColliding = true; }
        public void disable_collision() { isColliding = false; }

        public static bool areColliding(ref Entity a, ref Entity b)
        {
            // Both sides must have collision enabled. The comparisons are strict, so edges that
            // only touch do not collide: a at x=0 and b at x=28, both with box -14..14, meet at
            // 14, and 14 < 14 is false.
            return a.isColliding && b.isColliding &&
                a.x + a.cbox_x1 < b.x + b.cbox_x2 && b.x + b.cbox_x1 < a.x + a.cbox_x2 &&
                a.y + a.cbox_y1 < b.y + b.cbox_y2 && b.y + b.cbox_y1 < a.y + a.cbox_y2;
        }
    }
}
