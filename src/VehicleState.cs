using System;
using Franca;
using RalsaFen.Entities;

namespace RalsaFen
{
    /// <summary>
    /// The vehicle a player keeps between levels and in the save: the vehicle's entity type and
    /// the data it wrote (IVehicle.GetVehicleData). The default value is no vehicle.
    /// </summary>
    public readonly struct VehicleState : ISavable, ILoadable<VehicleState>
    {
        public readonly Type VehicleType;
        public readonly JVal Data;

        public VehicleState(Type vehicleType, JVal data)
        {
            VehicleType = vehicleType;
            Data = data;
        }

        /// <summary>
        /// A new vehicle entity of the stored type, set up from the stored data, or null when
        /// there is no vehicle.
        /// </summary>
        public Entity Create()
        {
            if (VehicleType == null)
                return null;
            return EntityPool.Get(VehicleType, Data, Vector2.Zero);
        }

        /// <summary>
        /// Written as null for no vehicle, otherwise as { Type: full type name, Data }.
        /// </summary>
        public void Save(BinJsonWriter writer)
        {
            if (VehicleType == null)
            {
                writer.WriteNull();
                return;
            }
            using (writer.OpenObject())
            {
                writer.Write("Type", VehicleType.FullName);
                writer.Write("Data", Data);
            }
        }

        /// <summary>
        /// Anything but an object naming a known entity type reads as no vehicle.
        /// </summary>
        public VehicleState Load(JVal json)
        {
            if (!json.IsObject || !json["Type"].IsString)
                return default;
            Type type = typeof(VehicleState).Assembly.GetType((string)json["Type"]);
            if (type == null || !typeof(Entity).IsAssignableFrom(type))
                return default;
            return new VehicleState(type, json["Data"]);
        }
    }
}
