/*
 * Factory that builds an Entity for the AISpawner passed to it.
 */
namespace RalsaFen.Entities;

public delegate Entity CreateSpawnEntityDelegate(AISpawner spawner);
