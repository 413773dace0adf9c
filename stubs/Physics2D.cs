// Stand-in for Unity's 2D physics (Rigidbody2D, Collider2D, CircleCollider2D, Collision2D, Physics2D):
// circles only, no gravity. Each step moves the bodies, sends the collision and trigger messages for
// pairs that start or stop touching, and pushes overlapping solid pairs apart.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        private Vector2 force;

        public Vector2 velocity;
        public float mass = 1;

        /// <summary>Applied over the next physics step.</summary>
        public void AddForce(Vector2 force) => this.force += force;

        internal void Integrate(float dt)
        {
            velocity += force / mass * dt;
            force = Vector2.zero;
            transform.position += (Vector3)(velocity * dt);
        }
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public Vector2 offset;

        // Both scale with the object, as in Unity.
        internal Vector2 Centre => (Vector2)transform.position + new Vector2(offset.x * transform.localScale.x, offset.y * transform.localScale.y);
        internal float Radius => radius * System.Math.Max(System.Math.Abs(transform.localScale.x), System.Math.Abs(transform.localScale.y));
    }

    public class Collision2D
    {
        public Collider2D collider { get; }
        public GameObject gameObject => collider.gameObject;

        internal Collision2D(Collider2D other) => collider = other;
    }

    public static class Physics2D
    {
        // Unity keeps a contact until the shapes part by more than its contact offset.
        private const float ContactOffset = 0.02f;
        private static readonly HashSet<(Collider2D, Collider2D)> ignored = new(), touching = new();

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            ignored.Add((collider1, collider2));
            ignored.Add((collider2, collider1));
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            PlayerLoop.Live<CircleCollider2D>().Where(c => (c.Centre - point).magnitude < c.Radius + radius).ToArray();

        internal static void Step(float dt)
        {
            foreach (var body in PlayerLoop.Live<Rigidbody2D>()) body.Integrate(dt);
            var colliders = PlayerLoop.Live<CircleCollider2D>();
            var active = colliders.ToHashSet();
            touching.RemoveWhere(pair => !active.Contains(pair.Item1) || !active.Contains(pair.Item2));
            for (int i = 0; i < colliders.Count; i++)
            for (int j = i + 1; j < colliders.Count; j++)
            {
                var (a, b) = (colliders[i], colliders[j]);
                if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy ||
                    a.gameObject == b.gameObject || ignored.Contains((a, b))) continue;
                bool wasTouching = touching.Contains((a, b)), trigger = a.isTrigger || b.isTrigger;
                var between = b.Centre - a.Centre;
                float depth = a.Radius + b.Radius - between.magnitude;
                // Enter messages go to any overlapping pair here, even when neither collider has a
                // Rigidbody2D, and no Stay messages are sent at all. Unity reports no contact
                // between two colliders without a body, and it sends OnCollisionStay2D or
                // OnTriggerStay2D on every step of a contact.
                if (depth > 0 && !wasTouching)
                {
                    touching.Add((a, b));
                    touching.Add((b, a));
                    string message = trigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D";
                    PlayerLoop.Send(a.gameObject, message, trigger ? b : new Collision2D(b));
                    PlayerLoop.Send(b.gameObject, message, trigger ? a : new Collision2D(a));
                }
                else if (depth < -ContactOffset && wasTouching)
                {
                    touching.Remove((a, b));
                    touching.Remove((b, a));
                    // A solid pair that parts gets no OnCollisionExit2D here, whereas Unity sends
                    // it to both objects.
                    if (!trigger) continue;
                    PlayerLoop.Send(a.gameObject, "OnTriggerExit2D", b);
                    PlayerLoop.Send(b.gameObject, "OnTriggerExit2D", a);
                }
                if (depth > 0 && !trigger && !ignored.Contains((a, b))) Separate(a, b, between.normalized, depth);
            }
        }

        private static void Separate(Collider2D a, Collider2D b, Vector2 normal, float depth)
        {
            var bodyA = a.GetComponent<Rigidbody2D>();
            var bodyB = b.GetComponent<Rigidbody2D>();
            // Both bodies take an equal share whatever their mass, while Unity's solver weighs the
            // response by mass.
            float share = bodyA && bodyB ? depth / 2 : depth;
            if (bodyA) Push(bodyA, -normal, share);
            if (bodyB) Push(bodyB, normal, share);
        }

        // Moves the body out along the normal and stops its motion into the other one.
        private static void Push(Rigidbody2D body, Vector2 direction, float distance)
        {
            body.transform.position += (Vector3)(direction * distance);
            float into = -(body.velocity.x * direction.x + body.velocity.y * direction.y);
            if (into > 0) body.velocity += direction * into;
        }
    }
}
