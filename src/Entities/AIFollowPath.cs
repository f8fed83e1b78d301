/*
 * Moves its entity along a chain of map path nodes, turning elapsed physics time into distance at
 * PixelsPerSecond. Start looks up the first node (pathID, or the entity's own ID) and its
 * successor, times that segment and snaps the entity to the first node; until then Routine and
 * PhysicsTick only keep LastPhysicsPos current. Each game tick Routine may set the shared paused
 * flag (player dead, or offscreen during arcade revive) or call Start again to resume once a
 * player is within UnpauseRange. PhysicsTick spends the elapsed time, crossing as many nodes as it
 * covers, and places the entity by straight or quarter-circle interpolation; in top-down mode the
 * path's Y drives Z. The extension class maps an entity's FixedRngHash to a patrol time offset.
 */
using System;
using System.Collections.Generic;
using RalsaFen.Maps;
using Franca;

namespace RalsaFen.Entities {
	public class AIFollowPath : BaseAI {
		public const int OffscreenPauseMarginX = 0;
		public const int OffscreenPauseMarginY = 0;

		private PathState path;
		private TimeSpan pathTime;
		private TimeSpan pathDuration;

		private SpeedScalar speedScalar;

		private bool autoStart;

		private bool started;

		private int? pathID;

		private bool topDown;

		private bool paused;

		/// <summary>
		/// Start sets this to Time.Game on an unpause, and PhysicsTick scales elapsed time by
		/// Calc.Alpha of the time since then; this far-past default keeps that span large before
		/// any unpause.
		/// </summary>
		private TimeSpan unpausedTime = TimeSpan.FromSeconds(short.MinValue);

		/// <summary>
		/// The speed scalar is kept for CalcPathSpeed; with a scalar of 1 the default speed is 32
		/// pixels per second.
		/// </summary>
		public AIFollowPath(Entity parent, bool autoStart = true, int? pathID = null, bool topDown = false) : base(parent) {
			speedScalar = Parent.SpeedScalar;
			PixelsPerSecond = 32 * (double)speedScalar;
			this.autoStart = autoStart;
			this.pathID = pathID;
			this.topDown = topDown;
		}

		public double PixelsPerSecond { get; set; }

		public Vector2 LastPhysicsPos { get; protected set; }

		/// <summary>
		/// Sets whether or not this AI pauses while the player is dead.
		/// </summary>
		public bool PauseOnPlayerDeath { get; set; }

		/// <summary>If the distance between this entity and the nearest player is lesser than this 
		/// value this entity will be allowed to start again after having been paused.</summary>
		public double UnpauseRange { get; set; }

		public bool PauseIfOffscreen { get; set; }

		/// <summary>
		/// If already started and paused, only the pause is cleared and the unpause time recorded,
		/// so path progress is kept; if started and not paused, nothing happens; otherwise the
		/// first segment is built.
		/// </summary>
		public void Start() {
			if(paused) {
				paused = false;
				if(started) {
					unpausedTime = Time.Game;
					return;
				}
			} else {
				if(started) { return; }
			}


			// GetNode falls back to a node with ID -1 at the entity's current spot, so an unknown
			// path leaves the entity where it stands.
			PathNode cur = GetNode(pathID ?? Parent.ID);
			PathNode next = GetNode(cur.NextID);

			path = new PathState(cur, next);
			SetPathProps();
			CalcPathSpeed();
			CalcPathDuration();

			if(topDown) {
				Parent.X = cur.Position.X;
				Parent.Z = cur.Position.Y;

				Parent.Y = Parent.Z;
			} else {
				Parent.Position = cur.Position;
			}

			LastPhysicsPos = Parent.Position;
			started = true;
		}

		protected override IEnumerable<int> Routine() {
			if(autoStart) { Start(); }

			// With autoStart false this waits for an outside Start call.
			while(!started) {
				LastPhysicsPos = Parent.Position;
				yield return 1;
			}

			while(true) {
				if(Parent != null && Parent.Map != null) {
					var target = Parent.Map.GetNearestPlayer(Parent.X, Parent.Y);
					if(target != null) {
						// A dead or dying player always pauses; the unpause test only runs when
						// not in that state and already paused.
						if(PauseOnPlayerDeath && (target.Dead || target.Dying)) {
							paused = true;
						} else if(UnpauseRange > 0 && paused) {
							// Distance runs from the player's mid-height to the nearest whole-tile
							// point of this entity's world rect; for a 2x1 rect at left 3.5, top
							// 4.5 the samples are (3.5, 4.5) and (4.5, 4.5).
							int height = (target.Sprite == null ? 1 : target.Sprite.SizeY);

							Vector2 source = new Vector2(target.Position.X, target.Position.Y - (height / 2d));
							RectangleF bounds = GetWorldRect();

							int width = Calc.Round(bounds.Width);
							int rows = Calc.Round(bounds.Height);

							double distSq = double.MaxValue;

							for(int y = 0;y < rows;y++) {
								for(int x = 0;x < width;x++) {
									double distSqNew = (source - new Vector2(bounds.Left + x, bounds.Top + y)).LengthSquared();
									if(distSqNew < distSq) {
										distSq = distSqNew;
									}
								}
							}

							// Start takes its paused-and-started branch here, resuming without
							// rebuilding the path.
							if(Math.Sqrt(distSq) < UnpauseRange) {
								Start();
							}
						}
					}
				}

				// Pauses only when all four corners are offscreen; only the UnpauseRange check or
				// an outside Start clears it.
				if(PauseIfOffscreen && Core.GameState.ArcadeRevive) {
					RectangleF rect = GetWorldRect();

					if(
						!Entity.IsOnScreen(new Vector2(rect.Left, rect.Top), OffscreenPauseMarginX, OffscreenPauseMarginY) &&
						!Entity.IsOnScreen(new Vector2(rect.Right, rect.Top), OffscreenPauseMarginX, OffscreenPauseMarginY) &&
						!Entity.IsOnScreen(new Vector2(rect.Left, rect.Bottom), OffscreenPauseMarginX, OffscreenPauseMarginY) &&
						!Entity.IsOnScreen(new Vector2(rect.Right, rect.Bottom), OffscreenPauseMarginX, OffscreenPauseMarginY)
					)
					{
						paused = true;
					}
				}

				yield return 1;
			}
		}

		public override void PhysicsTick(TimeSpan elapsed) {
			if(!started) {
				LastPhysicsPos = Parent.Position;
				return;
			}

			// A zero elapsed time freezes path progress while paused.
			if(paused) {
				elapsed = TimeSpan.Zero;
			} else {
				elapsed = elapsed.Multiply(Calc.Alpha(Time.Game - unpausedTime, 5, true));
			}

			LastPhysicsPos = Parent.Position;

			pathTime += elapsed;

			// One long tick can cross several nodes, carrying the leftover time; for example 2.3 s
			// of pathTime over 1 s segments advances twice and leaves 0.3 s. It stops once the
			// next node's ID is negative, the end of the path.
			while(path.Next.ID > -1 && pathTime >= pathDuration) {
				pathTime -= pathDuration;

				path = new PathState(path.Next, GetNode(path.Next.NextID));
				SetPathProps();
				CalcPathSpeed();
				CalcPathDuration();
			}

			// At the end of the path the entity is held on the last node.
			if(path.Next.ID < 0) {
				if(topDown) {
					Parent.X = path.Cur.Position.X;
					Parent.Z = path.Cur.Position.Y;

					if(Parent.OnGround) {
						Parent.Y = Parent.Z;
					}
				} else {
					Parent.Position = path.Cur.Position;
				}
			} else {
				double alpha = Calc.Alpha(pathTime, pathDuration, false);

				// Circle nodes trace a quarter arc, the angle running from 0 to π/2. For CircleY,
				// alpha 0 gives off = (-dist.X, 0), which is Cur, and alpha 1 gives off = (0,
				// dist.Y), which is Next, leaving vertically first; CircleX starts horizontally in
				// the same way.
				if(path.Cur.Type == PathType.CircleX || path.Cur.Type == PathType.CircleY) {
					double angle = alpha * 2 * Math.PI / (path.Cur.Type == PathType.CircleX ? 4 : 4);
					Vector2 dist = path.Next.Position - path.Cur.Position;

					Vector2 off;

					if(path.Cur.Type == PathType.CircleY) {
						off = new Vector2(-dist.X * Math.Cos(angle), dist.Y * Math.Sin(angle));
						Vector2 newPos = new Vector2(path.Next.Position.X, path.Cur.Position.Y) + off;

						if(topDown) {
							Parent.X = newPos.X;
							Parent.Z = newPos.Y;

							// Y is only overwritten while OnGround, so it is left alone while
							// airborne.
							if(Parent.OnGround) {
								Parent.Y = Parent.Z;
							}
						} else {
							Parent.Position = newPos;
						}
					} else {
						off = new Vector2(dist.X * Math.Sin(angle), -dist.Y * Math.Cos(angle));
						Vector2 newPos = new Vector2(path.Cur.Position.X, path.Next.Position.Y) + off;

						if(topDown) {
							Parent.X = newPos.X;
							Parent.Z = newPos.Y;

							if(Parent.OnGround) {
								Parent.Y = Parent.Z;
							}
						} else {
							Parent.Position = newPos;
						}
					}
				} else {
					Vector2 pos = Vector2.Lerp(path.Cur.Position, path.Next.Position, alpha);

					if(topDown) {
						Parent.X = pos.X;
						Parent.Z = pos.Y;

						if(Parent.OnGround) {
							Parent.Y = Parent.Z;
						}
					} else {
						Parent.Position = pos;
					}
				}
			}

			// Facing follows horizontal movement since the last tick; with no X change it is left
			// as it was.
			if(Parent.CanMirror) {
				Vector2 delta = Parent.Position - LastPhysicsPos;

				if(delta.X < 0) {
					Parent.Face(Direction.Left);
				} else if(delta.X > 0) {
					Parent.Face(Direction.Right);
				}
			}
		}

		/// <summary>
		/// Node settings are nullable; only those set override, the rest carry over from earlier
		/// nodes.
		/// </summary>
		private void SetPathProps() {
			if(path.Cur.PauseOffscreen.HasValue) {
				PauseIfOffscreen = path.Cur.PauseOffscreen.Value;
			}

			if(path.Cur.PauseOnPlayerDeath.HasValue) {
				PauseOnPlayerDeath = path.Cur.PauseOnPlayerDeath.Value;
			}

			if(path.Cur.UnpauseRange.HasValue) {
				UnpauseRange = path.Cur.UnpauseRange.Value;
			}
		}

		/// <summary>
		/// Speeds at or below 0.001 keep the previous PixelsPerSecond; speed 2 with scalar 1 gives
		/// 64.
		/// </summary>
		private void CalcPathSpeed() {
			float speed = path.Cur.Speed;

			if(speed > 1E-03) {
				PixelsPerSecond = 32f * speed * (double)speedScalar;
			}
		}

		/// <summary>
		/// For example, 64 pixels at 32 pixels per second gives a 2 second segment.
		/// </summary>
		private void CalcPathDuration() {
			double duration = path.DistPixels / PixelsPerSecond;
			pathDuration = TimeSpan.FromTicks((long)(duration * TimeSpan.TicksPerSecond));
		}

		private PathNode GetNode(int id) {
			if(Parent.Map == null) {
				if(topDown) {
					return new PathNode(-1, new Vector2(Parent.X, Parent.Z), -1, PathType.Default, 0);
				} else {
					return new PathNode(-1, Parent.Position, -1, PathType.Default, 0);
				}
			}

			PathNode node;
			if(!Parent.Map.Paths.TryGetValue(id, out node)) {
				if(topDown) {
					return new PathNode(-1, new Vector2(Parent.X, Parent.Z), -1, PathType.Default, 0);
				} else {
					return new PathNode(-1, Parent.Position, -1, PathType.Default, 0);
				}
			}

			return node;
		}

		/// <summary>
		/// Rect in tiles, centred on X and ending at Y, shifted half a tile; width 2, height 1 at
		/// (5, 10) gives left 4.5, top 9.5.
		/// </summary>
		private RectangleF GetWorldRect() {
			int width = (Parent.Sprite == null ? 1 : Parent.Sprite.SizeX);
			int height = (Parent.Sprite == null ? 1 : Parent.Sprite.SizeY);

			double left = Parent.X - (width / 2d) + (0.5);
			double top = Parent.Y - height + (0.5);

			return new RectangleF(left, top, width, height);
		}
	}

	public static class IPatrollerExtensions {
		/// <summary>
		/// Spreads the hash evenly over 0 to 2π seconds, one full patrol cycle in AIPatrol; a hash
		/// of half of uint.MaxValue gives about π seconds.
		/// </summary>
		public static TimeSpan GetDefaultPatrolTimeOffset(this Entity ent) {
			return TimeSpan.FromSeconds((double)((uint)ent.FixedRngHash) / uint.MaxValue * (Math.PI * 2));
		}
	}
}
