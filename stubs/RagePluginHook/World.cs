// Stand-in for the game engine's world (namespace Rage), written from what the plug-in calls: a small
// in-memory world of peds, vehicles and blips. It has no street map, physics or animation: tasks end
// at once and a point asked about is taken as on the street.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Rage
{
    public struct Vector3
    {
        private static readonly Random Rng = new Random();

        public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);

        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 other)
        {
            float dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// A random point on the ground plane within the given distance.
        /// </summary>
        public Vector3 Around(float distance)
        {
            var angle = Rng.NextDouble() * 2 * Math.PI;
            var radius = Rng.NextDouble() * distance;
            return new Vector3(X + (float)(radius * Math.Cos(angle)), Y + (float)(radius * Math.Sin(angle)), Z);
        }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", X, Y, Z);
    }

    public sealed class Model
    {
        /// <summary>
        /// The game's models, cut down to the stock ones the plug-in names; add-on models are not
        /// installed, so they are not valid.
        /// </summary>
        private static readonly HashSet<string> Installed = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "police", "police2", "police3", "sheriff", "sheriff2",
            "S_M_Y_COP_01", "S_F_Y_COP_01", "S_M_Y_HWAYCOP_01", "S_M_Y_Sheriff_01", "S_F_Y_Sheriff_01",
        };

        public Model(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsValid => Installed.Contains(Name);
    }

    public abstract class Entity
    {
        private bool _deleted;

        protected Entity(string model, Vector3 position, float heading)
        {
            Model = new Model(model);
            Position = position;
            Heading = heading;
            World.Entities.Add(this);
        }

        public Model Model { get; }
        public virtual Vector3 Position { get; set; }
        public float Heading { get; set; }
        public bool IsPersistent { get; set; }

        public bool Exists() => !_deleted;

        public virtual void Delete()
        {
            _deleted = true;
            World.Entities.Remove(this);
        }

        /// <summary>
        /// Hands the entity back to the game, which may clean it up from then on.
        /// </summary>
        public void Dismiss() => IsPersistent = false;

        public float DistanceTo(Vector3 position) => Position.DistanceTo(position);

        public float DistanceTo(Entity entity) => Position.DistanceTo(entity.Position);

        public Blip AttachBlip() => new Blip(this);

        /// <summary>
        /// The offset is in the entity's own frame: x to the right, y forward, z up. Heading 0 faces
        /// north (+Y) and grows counter-clockwise.
        /// </summary>
        public Vector3 GetOffsetPosition(Vector3 offset)
        {
            var radians = Heading * Math.PI / 180.0;
            float sin = (float)Math.Sin(radians), cos = (float)Math.Cos(radians);
            return new Vector3(
                Position.X + offset.X * cos - offset.Y * sin,
                Position.Y + offset.X * sin + offset.Y * cos,
                Position.Z + offset.Z);
        }
    }

    public class Vehicle : Entity
    {
        /// <summary>
        /// Seat -1 (driver) is index 0, then seats 0, 1 (rear left) and 2 (rear right).
        /// </summary>
        internal readonly Ped[] Occupants = new Ped[4];

        public Vehicle(string model, Vector3 position, float heading) : base(model, position, heading)
        {
        }

        public bool IsSeatFree(int seat) => Occupants[seat + 1] == null;

        public override void Delete()
        {
            foreach (var ped in Occupants)
                ped?.LeaveSeat();
            base.Delete();
        }
    }

    public class Ped : Entity
    {
        private int _seat;

        public Ped(string model, Vector3 position, float heading) : base(model, position, heading)
        {
            Tasks = new TaskInvoker(this);
        }

        public Ped(Vector3 position, float heading) : this("a_m_y_genstreet_01", position, heading)
        {
        }

        public TaskInvoker Tasks { get; }
        public bool BlockPermanentEvents { get; set; }
        public Vehicle CurrentVehicle { get; private set; }

        /// <summary>
        /// A seated ped goes wherever its vehicle goes.
        /// </summary>
        public override Vector3 Position
        {
            get => CurrentVehicle?.Position ?? base.Position;
            set => base.Position = value;
        }

        public bool IsInVehicle(Vehicle vehicle, bool atGetIn) => vehicle != null && CurrentVehicle == vehicle;

        public bool IsInAnyVehicle(bool atGetIn) => CurrentVehicle != null;

        /// <summary>
        /// A taken seat leaves the ped where it is.
        /// </summary>
        public void WarpIntoVehicle(Vehicle vehicle, int seat)
        {
            if (!vehicle.IsSeatFree(seat))
                return;

            LeaveSeat();
            vehicle.Occupants[seat + 1] = this;
            CurrentVehicle = vehicle;
            _seat = seat;
        }

        public override void Delete()
        {
            LeaveSeat();
            base.Delete();
        }

        internal void GetOut(Vehicle vehicle)
        {
            if (CurrentVehicle != vehicle)
                return;

            // The driver and rear left get out on the left, the others on the right.
            var side = _seat % 2 == 0 ? 2f : -2f;
            LeaveSeat();
            Position = vehicle.GetOffsetPosition(new Vector3(side, 0f, 0f));
        }

        internal void LeaveSeat()
        {
            if (CurrentVehicle == null)
                return;

            base.Position = CurrentVehicle.Position;
            CurrentVehicle.Occupants[_seat + 1] = null;
            CurrentVehicle = null;
        }
    }

    public enum LeaveVehicleFlags
    {
        LeaveDoorOpen = 256,
    }

    /// <summary>
    /// Each task is done at once, since the stand-in has no animation or path finding.
    /// </summary>
    public sealed class TaskInvoker
    {
        private readonly Ped _ped;

        internal TaskInvoker(Ped ped)
        {
            _ped = ped;
        }

        /// <summary>
        /// Nothing is left to stop, as every task has already ended.
        /// </summary>
        public void Clear()
        {
        }

        public void LeaveVehicle(Vehicle vehicle, LeaveVehicleFlags flags) => _ped.GetOut(vehicle);

        public void FollowNavigationMeshToPosition(Vector3 position, float heading, float speed)
        {
            _ped.Position = position;
            _ped.Heading = heading;
        }

        public void EnterVehicle(Vehicle vehicle, int seat) => _ped.WarpIntoVehicle(vehicle, seat);
    }

    public static class World
    {
        internal static readonly List<Entity> Entities = new List<Entity>();

        public static Vehicle[] GetAllVehicles() => Entities.OfType<Vehicle>().ToArray();

        public static Ped[] GetAllPeds() => Entities.OfType<Ped>().ToArray();

        /// <summary>
        /// With no street map, the point itself is taken as on the street.
        /// </summary>
        public static Vector3 GetNextPositionOnStreet(Vector3 position) => position;
    }

    public sealed class Blip
    {
        /// <summary>
        /// Blips with their route on, in the order it was switched on.
        /// </summary>
        private static readonly List<Blip> Routed = new List<Blip>();

        private readonly Entity _entity;
        private readonly Vector3 _position;
        private bool _deleted;

        public Blip(Vector3 position)
        {
            _position = position;
        }

        internal Blip(Entity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// The host's GPS: the blip whose route was switched on last and is still there.
        /// </summary>
        public static Blip Route => Routed.LastOrDefault(b => b.Exists());

        public Color Color { get; set; }

        public Vector3 Position => _entity?.Position ?? _position;

        /// <summary>
        /// A blip on an entity goes with it.
        /// </summary>
        public bool Exists() => !_deleted && (_entity == null || _entity.Exists());

        public void Delete() => _deleted = true;

        public void EnableRoute(Color color)
        {
            Routed.Remove(this);
            Routed.Add(this);
        }

        public void DisableRoute() => Routed.Remove(this);
    }
}
