namespace RalsaFen.Entities
{
    using Franca;
    using RalsaFen;
    using RalsaFen.Maps;
    using RalsaFen.Scenes;
    using RalsaFen.Particles;
    using RalsaFen.Sprites;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Franca.Audio;

    public class AIKaguya : BaseAI
    {
        // How many possible "stalks" can exist.
        public const int MaxStalks = 6;
        // Minimum base stalk offset (lower means closer)
        public const double StalkMinOffset = 3;
        // Maximum base stalk offset (higher means further)
        public const double StalkMaxOffset = 4.5;
        // How many animation frames each warning stage of the particles lasts
        public const double ParticleWarnFrames = 3;
        // Width of a stalks layer
        public const int StalksWidthTiles = 3;
        // How fast the teleport effect goes
        public const double TeleportEmoteSpeed = 2.25;

        /// <summary>
        /// Seconds the raised stalks stay up before being lowered, cut short if a teleport starts
        /// during the wait.
        /// </summary>
        public const double StalksUpSeconds = 5;

        // Left-most stalk X position
        private double stalkLeftX;
        // Current stalk height offsets
        private List<double> stalkOffsets = new List<double>();
        // Current stalk heights
        private List<int> stalkHeights = new List<int>() { 0, 1, 2, 3, 4, 5 };
        // All visible particles
        private List<ParticleRef> particles = new List<ParticleRef>();
        // All visible beams
        private List<MoonBeam> beams = new List<MoonBeam>();

        // If we are teleporting to a new platform
        bool teleporting;
        // The random number generator
        Random random;
        // Current platform to hover over
        int platform = 4;
        // If current platform layer is destroyed
        bool platformHidden;
        // Audio
        ISoundInstance beamSound;
        /// <summary>
        /// Set nowhere in this class; only the looping beam sound instance is used to stop the beam
        /// audio.
        /// </summary>
        TimeSpan beamStartTime;

        public AIKaguya(Entity parent)
            : base(parent)
        {
            // Seeded from both the entity and the save file, so stalk layouts repeat for the same
            // entity in the same save.
            this.random = new RNG(parent.FixedRngHash ^ Core.GameState.GameFileHash);
        }

        /// <summary>
        /// Raises one of the stalks top faces up by a height.
        /// </summary>
        /// <param name="layerIndex">The stalk index.</param>
        /// <param name="heightIndex">The height to change. 0 = use base, so height+1.</param>
        private void RaiseStalk(int layerIndex, int heightIndex, double originX)
        {
            var stalkBgLayerName = StringCache.ToStringCached(layerIndex, "StalkBG{0}");
            // Stalk layers are numbered from 1, matching the loop in RaiseStalks; a missing layer
            // or runtime is skipped.
            var stalkBgLayer = this.Parent.Map.GetLayer(stalkBgLayerName, true);

            var stalkLayerName = StringCache.ToStringCached(layerIndex, "Stalk{0}");
            var stalkLayer = this.Parent.Map.GetLayer(stalkLayerName, true);

            // Heights start at 1
            var heightFunctionName = StringCache.ToStringCached(heightIndex + 1, "up{0}");

            // A negative height index leaves this stalk untouched; heights come from stalkHeights,
            // which holds 0 to 5.
            if (heightIndex >= 0)
            {
                if (stalkBgLayer != null && stalkBgLayer.Runtime != null)
                {
                    // Don't use last offset since we make a new one.
                    stalkBgLayer.Origin = new Vector2(originX, 0.0);
                    stalkBgLayer.Offset = new Vector2(originX, stalkBgLayer.Offset.Y);
                    // LastOffset is set to the new offset so the layer does not interpolate or
                    // drag from its previous position on the jump.
                    stalkBgLayer.LastOffset = stalkBgLayer.Offset;
                    stalkBgLayer.Runtime.Call(stalkBgLayer.Script, heightFunctionName);
                }

                if (stalkLayer != null && stalkLayer.Runtime != null)
                {
                    // The raised stalk becomes solid; LowerStalk turns Blocks off again.
                    stalkLayer.Blocks = true;
                    // Don't use last offset since we make a new one.
                    stalkLayer.Origin = new Vector2(originX, 0);
                    stalkLayer.Offset = new Vector2(originX, stalkLayer.Offset.Y);
                    stalkLayer.LastOffset = stalkLayer.Offset;

                    stalkLayer.Runtime.Call(stalkLayer.Script, heightFunctionName);
                }
            }
        }

        /// <summary>
        /// Raises our stalks by a height.
        /// </summary>
        private void RaiseStalks()
        {
            Audio.PlaySound(AssetType.SfxRockSmash, 2, 0.5);

            var originX = this.stalkLeftX;

            // Only as many stalks as CalculateOffsets fitted are raised, so this can be fewer than
            // MaxStalks.
            for (int i = 1; i <= this.stalkOffsets.Count; i++)
            {
                RaiseStalk(i, stalkHeights[i - 1], originX);
                // Each stalk sits after the previous one by its random offset, for example left X
                // 2 with offsets 3.5 and 4 gives stalks at 2, 5.5 and 9.5.
                originX += this.stalkOffsets[i - 1];
            }
        }

        /// <summary>
        /// Calculates new offsets
        /// </summary>
        private void CalculateOffsets()
        {
            // The six heights are shuffled each cycle, so every stalk gets a different height from
            // 0 to 5.
            this.stalkHeights.Shuffle(this.random);

            this.stalkOffsets.Clear();

            // Now calc
            var leftEntity = Character.GetEntity("StalksLeft", true);
            // With no StalksLeft marker the range starts at 0, otherwise at its floored X.
            var lowLimit = leftEntity != null ? leftEntity.X.Floor() : 0;

            var rightEntity = Character.GetEntity("StalksRight", true);
            // Usable width in tiles, counted from lowLimit; the map fallback leaves room for the
            // last stalk's 3-tile width.
            var availableWidth = (rightEntity != null ? rightEntity.X.Floor() : (this.Parent.Map.Width - StalksWidthTiles)) - lowLimit + 1;

            double totalOffset = 0;
            for (int i = 0; i < MaxStalks; i++)
            {
                // Offset is uniform in [3, 4.5) tiles.
                var offset = StalkMinOffset + ((this.random.NextDouble() * (StalkMaxOffset - StalkMinOffset)));

                // Stops before a stalk would pass the right limit, so the total of the offsets
                // never exceeds availableWidth.
                if ((offset + totalOffset) > availableWidth)
                    break;

                this.stalkOffsets.Add(offset);
                totalOffset += offset;

                // The loop itself already ends after MaxStalks, so this break changes nothing.
                if (this.stalkOffsets.Count >= MaxStalks)
                    break;
            }

            // Random left shift uses the slack left over, keeping the whole row inside the range;
            // for example availableWidth 20 and total 15 gives a start of 0 to 5.
            this.stalkLeftX = this.random.NextDouble() * ((availableWidth - totalOffset));
        }

        /// <summary>
        /// Lowers one of the stalks top faces up by a height.
        /// </summary>
        /// <param name="layerIndex">The stalk index.</param>
        private void LowerStalk(int layerIndex)
        {
            var stalkBgLayerName = StringCache.ToStringCached(layerIndex, "StalkBG{0}");
            var stalkBgLayer = this.Parent.Map.GetLayer(stalkBgLayerName, true);

            var stalkLayerName = StringCache.ToStringCached(layerIndex, "Stalk{0}");
            var stalkLayer = this.Parent.Map.GetLayer(stalkLayerName, true);

            if (stalkBgLayer != null && stalkBgLayer.Runtime != null)
            {
                stalkBgLayer.Runtime.Call(stalkBgLayer.Script, "resetbase");
            }

            if (stalkLayer != null && stalkLayer.Runtime != null)
            {
                stalkLayer.Blocks = false;
                stalkLayer.Runtime.Call(stalkLayer.Script, "resetbase");
            }
        }

        /// <summary>
        /// Resets the arena: lowers every stalk, stops the beams, and removes all four platform
        /// layers.
        /// </summary>
        public void CleanUp()
        {
            this.LowerStalks();

            if (this.beams != null)
            {
                StartDissipateBeams();

                foreach (var beam in this.beams)
                    beam.Die();
            }

            this.Parent.Map.RemoveActiveLayer("Platform1");
            this.Parent.Map.RemoveActiveLayer("Platform2");
            this.Parent.Map.RemoveActiveLayer("Platform3");
            this.Parent.Map.RemoveActiveLayer("Platform4");
        }

        /// <summary>
        /// Lowers all used stalks.
        /// </summary>
        private void LowerStalks()
        {
            // Lowers all MaxStalks layers, not just the ones used this cycle, so stalks from an
            // earlier, longer layout are also reset.
            for (int i = 1; i <= MaxStalks; i++)
                LowerStalk(i);
        }

        private void SpawnParticle(double x)
        {
            var leftEntity = Character.GetEntity("StalksLeft", true);
            // Without a StalksLeft marker the markers sit 2 tiles above the bottom of the map.
            var y = leftEntity != null ? leftEntity.Y.Round() : (Parent.Map.Height - 2);

            // The fallback of 3 matches the left limit used by MakeBeamsVisible, so the markers
            // line up with the beams.
            var offset = (leftEntity != null ? leftEntity.X.Floor() : 3) + x;

            // Since it's 3 wide, the middle is actually 0.5 into the next tile
            offset += StalksWidthTiles / 2.0;

            // A marker is spawned for each stalk; it starts on the first warning stage, Emote1.
            this.particles.Add(Core.SpawnParticle(AssetType.ParticleBeamTarget, new Vector2(offset, y), false, true, 10));

            // Start warning...
            this.particles.Last().Value.Animation = AnimType.Emote1;
        }

        /// <summary>
        /// Spawns the particle indicators near ground level.
        /// </summary>
        private void SpawnParticles()
        {
            // This pass only sets Dead on particles that are already dead, so earlier markers are
            // not killed here; the list is then cleared.
            foreach (var particle in this.particles)
            {
                if (particle.Value != null && particle.Value.Dead)
                    particle.Value.Dead = true;
            }

            this.particles.Clear();

            var originX = this.stalkLeftX;

            // Uses the same start and offsets as RaiseStalks, so each marker lines up with a
            // stalk.
            for (int i = 1; i <= this.stalkOffsets.Count; i++)
            {
                SpawnParticle(originX);
                originX += this.stalkOffsets[i - 1];
            }

            Audio.PlaySound(AssetType.SfxBeamOn, 2);
        }

        /// <summary>
        /// Advances the warning particles' animations.
        /// </summary>
        /// <returns>Returns false once a particle reaches its last warning stage.</returns>
        private bool AnimateParticles()
        {
            var ret = true;

            foreach (var particleRef in this.particles)
            {
                var particle = particleRef.Value;

                if (particle != null && !particle.Dead)
                {
                    var p = particle;

                    // The first stage lasts twice as long (6 frames) as the later stages (3 frames
                    // each).
                    var animLength = p.Animation == AnimType.Emote1 ? (ParticleWarnFrames * 2) : (ParticleWarnFrames);
                    if (p.Frame >= animLength)
                    {
                        // Frame overflow past the stage length carries into the next stage.
                        p.Frame = p.Frame % ParticleWarnFrames;

                        if (p.Animation < AnimType.Emote3)
                            p.Animation++;

                        // Reaching Emote3 on any particle ends the warning for all of them.
                        if (p.Animation == AnimType.Emote3)
                            ret = false;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Spawns a beam at an X and a group.
        /// </summary>
        private void SpawnBeam(int index, double x)
        {
            // Beams are found by activation group "beam1", "beam2" and so on, so the map must hold
            // a MoonBeam for each stalk index.
            var actGroup = StringCache.ToStringCached(index, "beam{0}");

            foreach (var myEntity in this.Parent.Map.Entities)
            {
                var moonBeam = myEntity as MoonBeam;

                if (moonBeam != null)
                {
                    // Every MoonBeam in a matching group is moved and added, so one group can hold
                    // several beams.
                    if (moonBeam.ActivationGroup.IsString && actGroup == (string)moonBeam.ActivationGroup)
                    {
                        moonBeam.X = x;
                        moonBeam.Visible = true;
                        moonBeam.Emote(new EmoteAnim(1, 1, false)); // Start the beam

                        this.beams.Add(moonBeam);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the visiblity of our saved moon beams to visible.
        /// </summary>
        private void MakeBeamsVisible()
        {
            // Starting stalk X to the left
            var stalkX = this.stalkLeftX;
            // Starting beam group
            int beamGroup = 1;

            var leftEntity = Character.GetEntity("StalksLeft", true);
            // The beam X uses the same left limit and fallback of 3 as SpawnParticle, plus half
            // the stalk width, so each beam is centred on its stalk.
            var lowLimit = leftEntity != null ? Math.Floor(leftEntity.X) : 3;

            lowLimit += StalksWidthTiles / 2.0;

            // Beams from the last cycle are hidden and forgotten before the new ones are
            // collected.
            foreach (var beam in this.beams)
                beam.Visible = false;

            this.beams.Clear();

            for (int i = 1; i <= this.stalkOffsets.Count; i++)
            {
                SpawnBeam(beamGroup++, stalkX + lowLimit);
                stalkX += this.stalkOffsets[i - 1];
            }

            // Looping sound, kept so StartDissipateBeams can stop it.
            this.beamSound = Audio.PlaySound(AssetType.SfxBeam, 0.85, 1, true);
        }

        /// <summary>
        /// Sets all beams to idle, dissipates
        /// </summary>
        private void StartDissipateBeams()
        {
            // The loop is stopped only while it is playing.
            if (this.beamSound != null && this.beamSound.State == AudioState.Playing)
                this.beamSound.Stop();

            // Play the off sound if 1 is visible
            var firstBeam = this.beams.FirstOrDefault();

            // The off sound plays once, and only if the first beam is still visible.
            if (firstBeam != null && firstBeam.Visible)
                Audio.PlaySound(AssetType.SfxBeamOff, 2);

            // Off all beams
            foreach (var beam in this.beams)
                beam.Emote(new EmoteAnim(2, 1, false)); // Stop the beam

            // Dissipate particles
            foreach (var part in this.particles)
            {
                var particle = part.Value;

                if (particle != null)
                {
                    particle.Frame = 0;
                    // Markers move to the Emote4 stage and play once without looping.
                    particle.Animation = AnimType.Emote4;
                    particle.HasLooped = false;
                    particle.Loop = false;
                }
            }
        }

        /// <summary>
        /// Returns true to wait on the beams, until they finish.
        /// </summary>
        private bool WaitDissipateBeams()
        {
            // Goes backwards so RemoveAt does not skip entries.
            for (int i = this.beams.Count - 1; i >= 0; i--)
            {
                if (!this.beams[i].IsEmoting)
                {
                    this.beams[i].Visible = false;
                    this.beams.RemoveAt(i);
                }
            }

            return this.beams.Count > 0;
        }

        /// <summary>
        /// Starts teleportation
        /// </summary>
        public void StartTeleport()
        {
            this.teleporting = true;
            this.platformHidden = false;
        }

        /// <summary>
        /// Returns the world coordinates of a platform.
        /// </summary>
        public Vector3 GetPlatformCoords(int index)
        {
            // Looks up by the platform field, not by index, so the argument is ignored and the
            // current platform is always used.
            var coords = Character.GetEntity(StringCache.ToStringCached(platform, "PlatformCoords{0}"), true);

            // With no coords entity the boss stays where it is.
            if (coords == null) return Parent.Pos3D;

            return coords.Pos3D;
        }

        /// <summary>
        /// Hides the current platform.
        /// </summary>
        public void HideCurrentPlatform()
        {
            this.Parent.Map.RemoveActiveLayer(StringCache.ToStringCached(platform, "Platform{0}"));

            var platformCoords = GetPlatformCoords(platform);
            var pos = new Vector2(platformCoords.X, platformCoords.Y);

            // The cloud spawns half a tile below the platform coords.
            Core.SpawnParticle(AssetType.ParticleCloudDissipate, pos + new Vector2(0, 0.5), true, false, 15);

            this.platformHidden = true;
        }

        /// <summary>
        /// Picks a platform that isn't the current one.
        /// </summary>
        int PickNewPlatform()
        {
            // Platform order: 2 goes to 4, 3 goes to 1, 4 goes to 1 or 2, and any other value goes
            // to 3 or 4, so the new platform always differs from the current one.
            switch (this.platform)
            {
                case 2:
                    return 4;

                case 3:
                    return 1;

                case 4:
                    return (this.random.NextDouble() < 0.5) ? 2 : 1;

                default:
                    return (this.random.NextDouble() < 0.5) ? 3 : 4;
            }
        }

        /// <summary>
        /// Shows the boss again on a newly picked platform.
        /// </summary>
        /// <returns>Returns true while the teleport is still going on.</returns>
        bool FinishTeleport()
        {
            if (!this.teleporting)
                return false;

            // Keeps waiting while the current platform is still shown; HideCurrentPlatform sets
            // this flag.
            if (!this.platformHidden)
                return true;

            // Show new platform
            if (!this.Parent.IsEmoting || this.Parent.EmoteIndex != 3)
            {
                this.Parent.Visible = true;
                this.Parent.Emote(new EmoteAnim(3, TimeSpan.FromSeconds(-1), TeleportEmoteSpeed));

                Audio.PlaySound(AssetType.SfxTeleportAppear, 2);

                // Pick a new platform, and move to it
                this.platform = PickNewPlatform();
                this.Parent.Map.MakeActiveLayer(StringCache.ToStringCached(platform, "Platform{0}"));
                // Platforms 1 and 2 face right and 3 and 4 face left, so the boss faces the arena.
                this.Parent.Face(platform < 3 ? Direction.Right : Direction.Left);
                this.Parent.Pos3D = GetPlatformCoords(platform);
            }
            else if (this.Parent.IsEmotePermaFrozen)
            {
                this.Parent.StopEmoting();
                this.teleporting = false;
                this.platformHidden = false;
                return false;
            }

            return true;
        }

        protected override IEnumerable<int> Routine()
        {
            // Skips the first frame before the attack loop starts.
            yield return 1;

            while (true)
            {
                // Sleep a bit
                var timeOut = Time.Game + TimeSpan.FromSeconds(1.5);

                while (Time.Game < timeOut)
                    yield return 1;

                // Calculate offsets
                CalculateOffsets();

                // The beam emote is skipped during a teleport so it does not override the teleport
                // animation.
                if (!this.teleporting)
                    this.Parent.Emote(new EmoteAnim(1, 1, false));

                // Spawn particles on the ground
                SpawnParticles();
                // Loops until a marker reaches Emote3; restarts the idle emote whenever it ends.
                while (AnimateParticles())
                {
                    if (!this.teleporting && !this.Parent.IsEmoting)
                        this.Parent.Emote(new EmoteAnim(1, 1, false));

                    yield return 1; // Next frame
                }

                // Turn on the beams
                MakeBeamsVisible();

                // Wait for beam charge time.
                timeOut = Time.Game + TimeSpan.FromSeconds(2);

                while (Time.Game < timeOut)
                {
                    if (!this.teleporting && !this.Parent.IsEmoting)
                        this.Parent.Emote(new EmoteAnim(1, 1, false));

                    yield return 1;
                }

                // End the beam emote
                if (!this.teleporting)
                    this.Parent.Emote(default(EmoteAnim));

                // Dissolve the beams
                StartDissipateBeams();
                while (WaitDissipateBeams())
                    yield return 1;

                // Raise up top platforms
                RaiseStalks();

                // Wait for a few seconds.
                timeOut = Time.Game + TimeSpan.FromSeconds(StalksUpSeconds);
                // A teleport cuts the stalk wait short.
                while (Time.Game < timeOut && !this.teleporting)
                    yield return 1;

                // Move top platforms down
                Audio.PlaySound(AssetType.SfxRockSmash, 2, 0.5);
                LowerStalks();

                // Wait for platform descent time
                timeOut = Time.Game + TimeSpan.FromSeconds(0.5);
                while (Time.Game < timeOut && !this.teleporting)
                    yield return 1;

                // ON TP, animations are forcefully stopped, so wait for it to finish it's anim
                if (this.Parent.IsEmoting)
                {
                    while (!this.Parent.IsEmotePermaFrozen)
                        yield return 1;

                    yield return 1;
                }

                // Finish any pending teleport before starting over
                while (FinishTeleport())
                    yield return 1;
            }
        }
    }
}
