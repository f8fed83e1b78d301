/*
 * Turns a packed animation atlas into a character sprite that hands out the current frame for each
 * movement state, either plain or while carrying something. The constructor looks up every state's
 * animation by name and registers each one found under its (type, carrying) pair. It also maps
 * named event markers onto frame indices. Each public GetX method picks an animation, dropping
 * back along a chain of simpler states when one is missing or empty, then calls GetFrame. GetFrame
 * advances and wraps the caller's AnimState, fires events for the frames passed since the last
 * call, and returns the frame index. The caller's AnimState carries all per-call state, and the
 * animation fields are assigned only in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Franca;

namespace RalsaFen.Sprites
{
    /// <summary>
    /// Implements ISprite over one AnimationAtlas: every state has a plain and a carry animation
    /// field, and either may be null when the atlas has no matching name.
    /// </summary>
    public class PackedSprite : ISprite
    {
        /// <summary>
        /// Atlas is set before the first GetAnimation call because every lookup reads it, and
        /// animsByType is created before the first AddAnimToDict call; sizeX, sizeY and
        /// defaultPalettes are stored as given, with no checks.
        /// </summary>
        public PackedSprite(AnimationAtlas atlas, int sizeX, int sizeY, Palette[] defaultPalettes)
        {
            this.defaultPalettes = defaultPalettes;

            this.Atlas = atlas;

            this.animsByType = new Dictionary<KeyValuePair<AnimType, bool>, PackedSpriteAnimation>();

            // Standing is the only lookup made with fallback true, so it is non-null whenever the
            // atlas holds at least one animation, even when neither "idle" nor "Standing" exists
            // in any casing.
            this.standing = GetAnimation(idleKey, AnimType.Standing.ToString(), true);
            this.standingCarry = GetAnimation(idleCarryKey, AnimType.Standing.ToString() + "Carry", true);
            AddAnimToDict(AnimType.Standing, false, this.standing);
            AddAnimToDict(AnimType.Standing, true, this.standingCarry);

            // Idle tries the same "idle" key as standing, so when that key exists both states play
            // the same frames; only the alt name "Idle" differs, and a miss here leaves idle null,
            // which GetIdle answers by deferring to GetStanding.
            this.idle = GetAnimation(idleKey, AnimType.Idle.ToString(), false);
            this.idleCarry = GetAnimation(idleCarryKey, AnimType.Idle.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Idle, false, this.idle);
            AddAnimToDict(AnimType.Idle, true, this.idleCarry);

            this.crouching = GetAnimation(crouchKey, AnimType.Crouching.ToString(), false);
            // A null name skips the exact-name step, so this carry variant can only come from its
            // type-based alt name, here "CrouchingCarry", matched exactly or in any casing.
            this.crouchingCarry = GetAnimation(null, AnimType.Crouching.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Crouching, false, this.crouching);
            AddAnimToDict(AnimType.Crouching, true, this.crouchingCarry);

            this.moving = GetAnimation(walkKey, AnimType.Moving.ToString(), false);
            this.movingCarry = GetAnimation(walkCarryKey, AnimType.Moving.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Moving, false, this.moving);
            AddAnimToDict(AnimType.Moving, true, this.movingCarry);

            this.skidding = GetAnimation(skidKey, AnimType.Skidding.ToString(), false);
            this.skiddingCarry = GetAnimation(null, AnimType.Skidding.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Skidding, false, this.skidding);
            AddAnimToDict(AnimType.Skidding, true, this.skiddingCarry);

            this.jumping = GetAnimation(jumpKey, AnimType.Jumping.ToString(), false);
            this.jumpingCarry = GetAnimation(jumpCarryKey, AnimType.Jumping.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Jumping, false, this.jumping);
            AddAnimToDict(AnimType.Jumping, true, this.jumpingCarry);

            this.doubleJump = GetAnimation(djumpKey, AnimType.DoubleJump.ToString(), false);
            this.doubleJumpCarry = GetAnimation(null, AnimType.DoubleJump.ToString() + "Carry", false);
            AddAnimToDict(AnimType.DoubleJump, false, this.doubleJump);
            AddAnimToDict(AnimType.DoubleJump, true, this.doubleJumpCarry);

            this.apex = GetAnimation(apexKey, AnimType.Apex.ToString(), false);
            this.apexCarry = GetAnimation(null, AnimType.Apex.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Apex, false, this.apex);
            AddAnimToDict(AnimType.Apex, true, this.apexCarry);

            this.floating = GetAnimation(floatKey, AnimType.Floating.ToString(), false);
            this.floatingCarry = GetAnimation(null, AnimType.Floating.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Floating, false, this.floating);
            AddAnimToDict(AnimType.Floating, true, this.floatingCarry);

            this.sink = GetAnimation(sinkKey, AnimType.Sinking.ToString(), false);
            // Three names are tried for the carried sink: "csink", then "SinkingCarry", and only
            // if both miss, "c. sink" through a second lookup that has no alt; swimming below uses
            // the same three-step pattern.
            this.sinkCarry = GetAnimation(sinkCarryKey, AnimType.Sinking.ToString() + "Carry", false) ?? GetAnimation(sinkAltCarryKey, null, false);
            AddAnimToDict(AnimType.Sinking, false, this.sink);
            AddAnimToDict(AnimType.Sinking, true, this.sinkCarry);

            this.swim = GetAnimation(swimKey, AnimType.Swimming.ToString(), false);
            this.swimCarry = GetAnimation(swimCarryKey, AnimType.Swimming.ToString() + "Carry", false) ?? GetAnimation(swimAltCarryKey, null, false);
            AddAnimToDict(AnimType.Swimming, false, this.swim);
            AddAnimToDict(AnimType.Swimming, true, this.swimCarry);

            this.spinning = GetAnimation(spinKey, AnimType.Spinning.ToString(), false);
            this.spinningCarry = GetAnimation(spinCarryKey, AnimType.Spinning.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Spinning, false, this.spinning);
            AddAnimToDict(AnimType.Spinning, true, this.spinningCarry);

            this.falling = GetAnimation(fallKey, AnimType.Falling.ToString(), false);
            this.fallingCarry = GetAnimation(null, AnimType.Falling.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Falling, false, this.falling);
            AddAnimToDict(AnimType.Falling, true, this.fallingCarry);

            this.gliding = GetAnimation(glideKey, AnimType.Gliding.ToString(), false);
            this.glidingCarry = GetAnimation(null, AnimType.Gliding.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Gliding, false, this.gliding);
            AddAnimToDict(AnimType.Gliding, true, this.glidingCarry);

            this.running = GetAnimation(runKey, AnimType.Sprinting.ToString(), false);
            this.runCarry = GetAnimation(null, AnimType.Sprinting.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Sprinting, false, this.running);
            AddAnimToDict(AnimType.Sprinting, true, this.runCarry);

            this.runJumping = GetAnimation(runJumpKey, AnimType.SprintingJump.ToString(), false);
            this.runJumpCarry = GetAnimation(null, AnimType.SprintingJump.ToString() + "Carry", false);
            AddAnimToDict(AnimType.SprintingJump, false, this.runJumping);
            AddAnimToDict(AnimType.SprintingJump, true, this.runJumpCarry);

            // Sprinting apex and fall have no short key, so only the names "SprintingApex",
            // "SprintingFall" and their Carry forms can supply them; power up and power down below
            // work the same way.
            this.runApex = GetAnimation(null, AnimType.SprintingApex.ToString(), false);
            this.runApexCarry = GetAnimation(null, AnimType.SprintingApex.ToString() + "Carry", false);
            AddAnimToDict(AnimType.SprintingApex, false, this.runApex);
            AddAnimToDict(AnimType.SprintingApex, true, this.runApexCarry);

            this.runFalling = GetAnimation(null, AnimType.SprintingFall.ToString(), false);
            this.runFallCarry = GetAnimation(null, AnimType.SprintingFall.ToString() + "Carry", false);
            AddAnimToDict(AnimType.SprintingFall, false, this.runFalling);
            AddAnimToDict(AnimType.SprintingFall, true, this.runFallCarry);

            // Dying tries "ded", then "Dying", each also in any casing, and only after both miss,
            // "booped".
            this.dying = GetAnimation(dyingKey, AnimType.Dying.ToString(), false);
            if (this.dying == null)
                this.dying = GetAnimation(dyingKeyAlt, null, false);
            this.dyingCarry = GetAnimation(null, AnimType.Dying.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Dying, false, this.dying);
            AddAnimToDict(AnimType.Dying, true, this.dyingCarry);

            this.powerUp = GetAnimation(null, AnimType.PowerUp.ToString(), false);
            this.powerUpCarry = GetAnimation(null, AnimType.PowerUp.ToString() + "Carry", false);
            AddAnimToDict(AnimType.PowerUp, false, this.powerUp);
            AddAnimToDict(AnimType.PowerUp, true, this.powerUpCarry);

            this.powerDown = GetAnimation(null, AnimType.PowerDown.ToString(), false);
            this.powerDownCarry = GetAnimation(null, AnimType.PowerDown.ToString() + "Carry", false);
            AddAnimToDict(AnimType.PowerDown, false, this.powerDown);
            AddAnimToDict(AnimType.PowerDown, true, this.powerDownCarry);

            this.shoot = GetAnimation(shootKey, AnimType.Shoot.ToString(), false);
            this.shootCarry = GetAnimation(null, AnimType.Shoot.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Shoot, false, this.shoot);
            AddAnimToDict(AnimType.Shoot, true, this.shootCarry);

            this.curl = GetAnimation(curlKey, AnimType.Curl.ToString(), false);
            this.curlCarry = GetAnimation(null, AnimType.Curl.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Curl, false, this.curl);
            AddAnimToDict(AnimType.Curl, true, this.curlCarry);

            this.rise = GetAnimation(riseKey, AnimType.Rise.ToString(), false);
            this.riseCarry = GetAnimation(null, AnimType.Rise.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Rise, false, this.rise);
            AddAnimToDict(AnimType.Rise, true, this.riseCarry);

            this.ball = GetAnimation(ballKey, AnimType.Ball.ToString(), false);
            this.ballCarry = GetAnimation(null, AnimType.Ball.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Ball, false, this.ball);
            AddAnimToDict(AnimType.Ball, true, this.ballCarry);

            this.roll = GetAnimation(rollKey, AnimType.Roll.ToString(), false);
            this.rollCarry = GetAnimation(null, AnimType.Roll.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Roll, false, this.roll);
            AddAnimToDict(AnimType.Roll, true, this.rollCarry);

            this.kick = GetAnimation(kickKey, AnimType.Kick.ToString(), false);
            this.kickCarry = GetAnimation(null, AnimType.Kick.ToString() + "Carry", false);
            AddAnimToDict(AnimType.Kick, false, this.kick);
            AddAnimToDict(AnimType.Kick, true, this.kickCarry);

            this.specialWindUp = GetAnimation(preKey, AnimType.SpecialWindUp.ToString(), false);
            this.specialWindUpCarry = GetAnimation(null, AnimType.SpecialWindUp.ToString() + "Carry", false);
            AddAnimToDict(AnimType.SpecialWindUp, false, this.specialWindUp);
            AddAnimToDict(AnimType.SpecialWindUp, true, this.specialWindUpCarry);

            this.specialEaseOut = GetAnimation(postKey, AnimType.SpecialEaseOut.ToString(), false);
            this.specialEaseOutCarry = GetAnimation(null, AnimType.SpecialEaseOut.ToString() + "Carry", false);
            AddAnimToDict(AnimType.SpecialEaseOut, false, this.specialEaseOut);
            AddAnimToDict(AnimType.SpecialEaseOut, true, this.specialEaseOutCarry);

            this.wallSlide = GetAnimation(wallSlideKey, AnimType.WallSlide.ToString(), false);
            this.wallSlideCarry = GetAnimation(null, AnimType.WallSlide.ToString() + "Carry", false);
            AddAnimToDict(AnimType.WallSlide, false, this.wallSlide);
            AddAnimToDict(AnimType.WallSlide, true, this.wallSlideCarry);

            this.buttSlide = GetAnimation(buttSlideKey, AnimType.ButtSlide.ToString(), false);
            this.buttSlideCarry = GetAnimation(buttSlideCarryKey, AnimType.ButtSlide.ToString() + "Carry", false);
            AddAnimToDict(AnimType.ButtSlide, false, this.buttSlide);
            AddAnimToDict(AnimType.ButtSlide, true, this.buttSlideCarry);

            // Emote slots 1 to 32 use the keys "emote", "emote2" up to "emote32". For i = 4 the
            // index is 5, the key is "emote5" and the type is the AnimType value four steps past
            // Emote1. A missing emote leaves no entry in either dictionary.
            this.emotes = new Dictionary<int, PackedSpriteAnimation>();
            for (int i = 0; i <= 31; i++)
            {
                int index = i + 1;

                // Emotes may be named emote, emote2, emote3, etc.
                string key = (index == 1) ? emoteKey : (emoteKey + (index.ToStringInvariant()));

                // The AnimType is computed by integer offset from Emote1, so slot n registers
                // under the enum value n - 1 past Emote1.
                AnimType type = (AnimType)((int)AnimType.Emote1 + i);

                var anim = GetAnimation(key, type.ToString(), false);
                if (anim != null)
                {
                    this.emotes[index] = anim;
                    AddAnimToDict(type, false, anim);
                }
            }
            // Pipe emote
            var pipeAnim = GetAnimation(pipeEmoteKey, null, false);
            // A "pipe" animation takes slot PipeEmoteIndex and the Emote32 registration,
            // overwriting whatever "emote32" the loop stored there.
            if (pipeAnim != null)
            {
                this.emotes[PipeEmoteIndex] = pipeAnim;
                AddAnimToDict(AnimType.Emote32, false, pipeAnim);
            }

            this.SizeX = sizeX;
            this.SizeY = sizeY;

            // High frame rate is reported only when the moving animation exists and has at least
            // three frames; a two-frame walk, or no walk at all, leaves it false.
            highFps = (moving != null && moving.Count >= 3);
        }

        /// <summary>
        /// Returns the animation registered for the exact (type, carrying) pair, or null. No
        /// fallback chain applies here, so asking for a carry variant that was not found returns
        /// null even when the plain animation exists.
        /// </summary>
        public PackedSpriteAnimation GetAnimationInfo(AnimType type, bool carrying)
        {
            PackedSpriteAnimation result;
            if (!animsByType.TryGetValue(new KeyValuePair<AnimType, bool>(type, carrying), out result))
                return null;
            return result;
        }

        /// <summary>
        /// Null animations are skipped, so the dictionary holds only animations that were found,
        /// and a later call for the same pair overwrites the earlier one, as the pipe emote does
        /// for Emote32.
        /// </summary>
        void AddAnimToDict(AnimType type, bool carrying, PackedSpriteAnimation anim)
        {
            if (anim != null)
                animsByType[new KeyValuePair<AnimType, bool>(type, carrying)] = anim;
        }

        /// <summary>
        /// Resolves an atlas animation in four steps: exact name, exact alt, a case-insensitive
        /// scan for either, and then, only when fallback is true, a default animation. Without
        /// fallback a miss returns null; otherwise the result is wrapped together with the events
        /// that land on its frames.
        /// </summary>
        PackedSpriteAnimation GetAnimation(string name, string alt, bool fallback = false)
        {
            Animation animation;
            // A null name skips the exact lookup and a null alt skips the second, so a call with
            // both null and fallback false returns null without scanning.
            if (name == null || !Atlas.Animations.TryGetValue(name, out animation))
            {
                if (alt == null || !Atlas.Animations.TryGetValue(alt, out animation))
                {
                    // Try again with case insensitivity.
                    animation = null;
                    if (name != null || alt != null)
                    {
                        // For each key the name is checked before the alt, but the loop stops at
                        // the first key in enumeration order that matches either, so an alt match
                        // on an earlier key wins over a name match on a later one.
                        foreach (string key in Atlas.Animations.Keys)
                        {
                            if (name != null && StringHelper.CaseInsensitiveComparer.Equals(name, key))
                            {
                                animation = Atlas.Animations[key];
                                break;
                            }
                            if (alt != null && StringHelper.CaseInsensitiveComparer.Equals(alt, key))
                            {
                                animation = Atlas.Animations[key];
                                break;
                            }
                        }
                    }

                    // Reached only when every name-based attempt failed; for all lookups except
                    // standing this returns null.
                    if (animation == null)
                    {
                        if (fallback)
                        {
                            // Animations named "base" or "merged" are skipped first; the ?? only
                            // takes effect when every animation has one of those two names, and
                            // then the first entry is used.
                            animation = Atlas.Animations.Where((kvp) => (kvp.Key != "base") && (kvp.Key != "merged")).Select((kvp) => kvp.Value).FirstOrDefault() ?? Atlas.Animations.First().Value;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            // Events are found by shared regions: each atlas event contributes its name, and every
            // frame of this animation that uses the same region FrameIndex as the event's first
            // frame gets that event. For example, "event:step" with first-frame region 7, against
            // frames with regions 5, 7, 9, 7, yields ("step", 1) and ("step", 3).
            List<AnimEvent> events = null;
            if (animation != null)
            {
                events = new List<AnimEvent>();
                // Events with no frames, or whose name lacks the "event:" prefix, are ignored.
                foreach (Animation ev in Atlas.Events)
                {
                    if (ev.FrameCount > 0 && ev.Name.StartsWith("event:"))
                    {
                        // IndexOf finds the first colon, so a marker named "event:x:y" produces
                        // the event name "x:y".
                        string evName = ev.Name.Substring(ev.Name.IndexOf(':') + 1);
                        // Only the event's first frame matters; its region index is the marker
                        // compared against every frame of the animation.
                        int evRegion = ev[0].Region.FrameIndex;
                        for (int fr = 0; fr < animation.FrameCount; fr++)
                        {
                            if (animation[fr].Region.FrameIndex == evRegion)
                            {
                                events.Add(new AnimEvent(evName, fr));
                            }
                        }
                    }
                }
            }

            // A found animation always gets a non-null event list, which is empty when no event
            // region matches.
            if (animation != null)
                return new PackedSpriteAnimation(animation, events);
            return null;
        }

        /// <summary>
        /// Converts the caller's running time in state.Frame into a frame index. It wraps the time
        /// with Calc.Mod against TotalFrames and then walks the frames, subtracting each
        /// UnitFrameTime until the remaining time runs out. When allowed, it fires the events of
        /// every frame passed since state.LastFrame, then stores the new frame in LastFrame.
        /// </summary>
        int GetFrame(AnimState state, PackedSpriteAnimation anim, bool reverse = false)
        {
            // get current frame
            double t = Calc.Mod(state.Frame, anim.TotalFrames);
            // Looping is judged on the unwrapped value, before it is replaced: a Frame at or
            // beyond TotalFrames, or below zero, marks the animation as looped, and the stored
            // Frame becomes the wrapped one.
            state.HasAnimLooped = state.Frame >= anim.TotalFrames || state.Frame < 0;
            state.Frame = t;

            int frame;
            if (reverse)
            {
                // Measures time from the end of the cycle, so walking the frames forward on that
                // time picks them from last to first.
                t = anim.TotalFrames - t; // relative index, starting at last
                // Reverse example with frame times 2, 3, 1 and TotalFrames 6: a wrapped t of 1
                // becomes 5; subtracting 2 leaves 3, then subtracting 3 leaves 0, which meets t <=
                // 0 at frame 1. A t of 0 becomes 6 and ends at frame 2, so the cycle starts from
                // the last frame.
                for (frame = 0; frame < anim.Count; ++frame)
                {
                    t -= anim[frame].UnitFrameTime;
                    if (t <= 0)
                        break;
                }
            }
            else
            {
                // Forward example with frame times 2, 3, 1: t = 4 drops to 2 after frame 0 and to
                // -1 after frame 1, so frame 1 is chosen. Because the test is strict, t = 2
                // exactly also lands on frame 1 rather than frame 0.
                for (frame = 0; frame < anim.Count; ++frame)
                {
                    t -= anim[frame].UnitFrameTime;
                    if (t < 0)
                        break;
                }
            }
            // If the loop never breaks, frame ends equal to Count, and this modulo turns it into
            // 0.
            frame = frame % anim.Count; // mod frame count just to be safe, since this completely messes up rendering

            // Events fire only when the animation has some and the state allows them; the frame
            // index is returned either way.
            if (anim.Events != null && anim.Events.Count > 0 && state.AllowEvents)
            {
                // endFrame places the new frame on the same unwrapped scale as LastFrame: after a
                // loop it moves one full cycle ahead, or behind in reverse, so the range between
                // them covers the wrap.
                int endFrame = frame;
                if (state.HasAnimLooped)
                {
                    if (reverse)
                        endFrame -= anim.Count;
                    else
                        endFrame += anim.Count;
                }

                if (reverse)
                {
                    // A negative LastFrame in reverse is treated as Count, so the first scan
                    // starts at the last frame.
                    if (state.LastFrame < 0)
                        state.LastFrame = anim.Count;

                    int iters = 0;
                    // Reverse example with Count 4, LastFrame 1 and a looped new frame 2: endFrame
                    // is -2, f runs 0, -1, -2, and each f is reduced by Calc.Mod against 4 before
                    // it is matched with event frames.
                    for (int f = (state.LastFrame - 1); f >= endFrame; --f)
                    {
                        // Iterations are capped at Count, so at most Count consecutive positions
                        // are scanned per call, however far apart LastFrame and endFrame are.
                        if (iters >= anim.Count)
                            break;

                        int fr = Calc.Mod(f, anim.Count);
                        foreach (var ev in anim.Events)
                        {
                            if (ev.Frame == fr)
                                state.TriggerEvent(ev.Name);
                        }
                        iters++;
                    }
                }
                else
                {
                    int iters = 0;
                    // Forward example with Count 4, LastFrame 2 and a looped new frame 1: endFrame
                    // is 5 and f runs 3, 4, 5, each reduced by Calc.Mod against 4. When there is
                    // no loop and the frame is unchanged, LastFrame + 1 exceeds endFrame and
                    // nothing fires.
                    for (int f = (state.LastFrame + 1); f <= endFrame; ++f)
                    {
                        if (iters >= anim.Count)
                            break;

                        int fr = Calc.Mod(f, anim.Count);
                        foreach (var ev in anim.Events)
                        {
                            if (ev.Frame == fr)
                                state.TriggerEvent(ev.Name);
                        }
                        iters++;
                    }
                }
            }

            // LastFrame is updated even when events are disabled, so turning AllowEvents back on
            // does not replay the frames passed in between.
            state.LastFrame = frame;

            return frame;
        }

        /// <summary>
        /// Every GetX overload without the out parameter forwards to its out overload and discards
        /// the frame index.
        /// </summary>
        public ISpriteFrame GetStanding(AnimState state, bool carrying)
        {
            int frame;
            return GetStanding(state, carrying, out frame);
        }

        /// <summary>
        /// When standing is missing or has no frames, the moving animation is used and carrying is
        /// ignored; otherwise carrying picks standingCarry and falls back to the plain standing
        /// frames.
        /// </summary>
        public ISpriteFrame GetStanding(AnimState state, bool carrying, out int frame)
        {
            if (this.standing == null || this.standing.Count == 0)
            {
                var anim = this.moving;
                frame = GetFrame(state, anim);
                return anim[frame];
            }
            else
            {
                // Most getters use this pattern: when carrying, use the carry variant if one was
                // found, else the plain animation.
                var anim = (carrying ? (this.standingCarry ?? this.standing) : this.standing);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetIdle(AnimState state, bool carrying)
        {
            int frame;
            return GetIdle(state, carrying, out frame);
        }

        /// <summary>
        /// Idle defers to GetStanding, with the same carrying flag, when it has no frames.
        /// </summary>
        public ISpriteFrame GetIdle(AnimState state, bool carrying, out int frame)
        {
            if (this.idle == null || this.idle.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.idleCarry ?? this.idle) : this.idle);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        /// <summary>
        /// This Has property and the others like it that test Count are true only for a found
        /// animation with at least one frame; the carry variant is not considered.
        /// </summary>
        public bool HasCrouch { get { return (this.crouching != null && this.crouching.Count > 0); } }

        public ISpriteFrame GetCrouching(AnimState state, bool carrying)
        {
            int frame;
            return GetCrouching(state, carrying, out frame);
        }

        public ISpriteFrame GetCrouching(AnimState state, bool carrying, out int frame)
        {
            if (this.crouching == null || this.crouching.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.crouchingCarry ?? this.crouching) : this.crouching);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetMoving(AnimState state, bool carrying)
        {
            int frame;
            return GetMoving(state, carrying, out frame);
        }

        /// <summary>
        /// Moving ends its chain at GetStanding, and a missing carry walk uses the plain walk
        /// frames.
        /// </summary>
        public ISpriteFrame GetMoving(AnimState state, bool carrying, out int frame)
        {
            if (this.moving == null || this.moving.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.movingCarry ?? this.moving) : this.moving);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSprinting(AnimState state, bool carrying)
        {
            int frame;
            return GetSprinting(state, carrying, out frame);
        }

        /// <summary>
        /// When carrying but no sprint carry animation exists, the request goes to GetMoving with
        /// carrying, so the sprint frames are used only with a carry animation of their own.
        /// </summary>
        public ISpriteFrame GetSprinting(AnimState state, bool carrying, out int frame)
        {
            if (this.running == null || this.running.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else if (carrying && this.runCarry == null)
            {
                return GetMoving(state, true, out frame);
            }
            else
            {
                var anim = (carrying ? (this.runCarry ?? this.running) : this.running);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSprintingJump(AnimState state, bool carrying)
        {
            int frame;
            return GetSprintingJump(state, carrying, out frame);
        }

        /// <summary>
        /// Same pattern as GetSprinting: a missing sprint jump, or a carry request without a
        /// sprint-jump carry animation, goes to GetJumping.
        /// </summary>
        public ISpriteFrame GetSprintingJump(AnimState state, bool carrying, out int frame)
        {
            if (this.runJumping == null || this.runJumping.Count == 0)
            {
                return GetJumping(state, carrying, out frame);
            }
            else if (carrying && this.runJumpCarry == null)
            {
                return GetJumping(state, true, out frame);
            }
            else
            {
                var anim = (carrying ? (this.runJumpCarry ?? this.runJumping) : this.runJumping);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSprintingApex(AnimState state, bool carrying)
        {
            int frame;
            return GetSprintingApex(state, carrying, out frame);
        }

        /// <summary>
        /// Falls back to GetApex, which in turn falls back to GetJumping when it has no apex
        /// frames.
        /// </summary>
        public ISpriteFrame GetSprintingApex(AnimState state, bool carrying, out int frame)
        {
            if (this.runApex == null || this.runApex.Count == 0)
            {
                return GetApex(state, carrying, out frame);
            }
            else if (carrying && this.runApexCarry == null)
            {
                return GetApex(state, true, out frame);
            }
            else
            {
                var anim = (carrying ? (this.runApexCarry ?? this.runApex) : this.runApex);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSprintingFall(AnimState state, bool carrying)
        {
            int frame;
            return GetSprintingFall(state, carrying, out frame);
        }

        /// <summary>
        /// Without a sprint fall, a sprint jump is preferred over the ordinary fall, and the carry
        /// case checks runJumpCarry instead. For example, when carrying with runFalling present but
        /// runFallCarry and runJumpCarry both null, the result comes from GetFalling with carrying
        /// true.
        /// </summary>
        public ISpriteFrame GetSprintingFall(AnimState state, bool carrying, out int frame)
        {
            if (this.runFalling == null || this.runFalling.Count == 0)
            {
                return (this.runJumping != null) ? GetSprintingJump(state, carrying, out frame) : GetFalling(state, carrying, out frame);
            }
            else if (carrying && this.runFallCarry == null)
            {
                return (this.runJumpCarry != null) ? GetSprintingJump(state, true, out frame) : GetFalling(state, true, out frame);
            }
            else
            {
                var anim = (carrying ? (this.runFallCarry ?? this.runFalling) : this.runFalling);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSkidding(AnimState state, bool carrying)
        {
            int frame;
            return GetSkidding(state, carrying, out frame);
        }

        /// <summary>
        /// A carried skid needs skiddingCarry; without it the carry walk path in GetMoving supplies
        /// the frames.
        /// </summary>
        public ISpriteFrame GetSkidding(AnimState state, bool carrying, out int frame)
        {
            if (this.skidding == null || this.skidding.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else if (carrying && this.skiddingCarry == null)
            {
                return GetMoving(state, true, out frame);
            }
            else
            {
                var anim = (carrying ? (this.skiddingCarry ?? this.movingCarry ?? this.skidding) : this.skidding);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetJumping(AnimState state, bool carrying)
        {
            int frame;
            return GetJumping(state, carrying, out frame);
        }

        /// <summary>
        /// Jumping falls back to moving. Floating, sinking, falling, swimming, spinning, apex and
        /// double jump all end up here when their own animations are absent.
        /// </summary>
        public ISpriteFrame GetJumping(AnimState state, bool carrying, out int frame)
        {
            if (this.jumping == null || this.jumping.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.jumpingCarry ?? this.jumping) : this.jumping);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetDoubleJump(AnimState state, bool carrying)
        {
            int frame;
            return GetDoubleJump(state, carrying, out frame);
        }

        /// <summary>
        /// Unlike most states, a carry request without doubleJumpCarry does not borrow the plain
        /// double jump; it goes to GetJumping, which can use jumpingCarry.
        /// </summary>
        public ISpriteFrame GetDoubleJump(AnimState state, bool carrying, out int frame)
        {
            if (this.doubleJump == null || this.doubleJump.Count == 0 || (carrying && this.doubleJumpCarry == null))
            {
                return GetJumping(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.doubleJumpCarry) : this.doubleJump);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        /// <summary>
        /// True only for a found apex animation with frames, which is also the condition under
        /// which GetApex avoids the jump fallback.
        /// </summary>
        public bool HasApex { get { return (this.apex != null && this.apex.Count > 0); } }

        public ISpriteFrame GetApex(AnimState state, bool carrying)
        {
            int frame;
            return GetApex(state, carrying, out frame);
        }

        public ISpriteFrame GetApex(AnimState state, bool carrying, out int frame)
        {
            if (this.apex == null || this.apex.Count == 0)
            {
                return GetJumping(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.apexCarry ?? this.apex) : this.apex);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public bool HasFloat { get { return (this.floating != null && this.floating.Count > 0); } }

        public ISpriteFrame GetFloating(AnimState state, bool carrying)
        {
            int frame;
            return GetFloating(state, carrying, out frame);
        }

        /// <summary>
        /// Floating follows the same strict carry rule as double jump and then hands off to
        /// GetSinking. A full miss walks floating, sinking, falling, jumping, moving and standing
        /// in turn.
        /// </summary>
        public ISpriteFrame GetFloating(AnimState state, bool carrying, out int frame)
        {
            if (this.floating == null || this.floating.Count == 0 || (carrying && this.floatingCarry == null))
            {
                return GetSinking(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? this.floatingCarry : this.floating);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSinking(AnimState state, bool carrying)
        {
            int frame;
            return GetSinking(state, carrying, out frame);
        }

        /// <summary>
        /// Carrying uses sinkCarry, which the constructor may have filled from any of three names,
        /// before dropping to the plain sink frames.
        /// </summary>
        public ISpriteFrame GetSinking(AnimState state, bool carrying, out int frame)
        {
            if (this.sink == null || this.sink.Count == 0)
            {
                return GetFalling(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.sinkCarry ?? this.sink) : this.sink);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSwimming(AnimState state, bool carrying)
        {
            int frame;
            return GetSwimming(state, carrying, out frame);
        }

        /// <summary>
        /// Swimming and spinning both fall back straight to GetJumping, skipping the falling
        /// states.
        /// </summary>
        public ISpriteFrame GetSwimming(AnimState state, bool carrying, out int frame)
        {
            if (this.swim == null || this.swim.Count == 0)
            {
                return GetJumping(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.swimCarry ?? this.swim) : this.swim);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetSpinning(AnimState state, bool carrying)
        {
            int frame;
            return GetSpinning(state, carrying, out frame);
        }

        public ISpriteFrame GetSpinning(AnimState state, bool carrying, out int frame)
        {
            if (this.spinning == null || this.spinning.Count == 0)
            {
                return GetJumping(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.spinningCarry ?? this.spinning) : this.spinning);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetFalling(AnimState state, bool carrying)
        {
            int frame;
            return GetFalling(state, carrying, out frame);
        }

        /// <summary>
        /// The carry choice tries fallingCarry, then jumpingCarry, then the plain fall, so a
        /// carried fall can borrow the carry jump frames.
        /// </summary>
        public ISpriteFrame GetFalling(AnimState state, bool carrying, out int frame)
        {
            if (this.falling == null || this.falling.Count == 0)
            {
                return GetJumping(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.fallingCarry ?? this.jumpingCarry ?? this.falling) : this.falling);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetGliding(AnimState state, bool carrying)
        {
            int frame;
            return GetGliding(state, carrying, out frame);
        }
        /// <summary>
        /// Gliding requires glidingCarry when carrying, and otherwise drops to GetFalling, as it
        /// also does when it has no frames.
        /// </summary>
        public ISpriteFrame GetGliding(AnimState state, bool carrying, out int frame)
        {
            if (this.gliding == null || this.gliding.Count == 0 || (carrying && this.glidingCarry == null))
            {
                return GetFalling(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.glidingCarry) : this.gliding);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetDying(AnimState state, bool carrying)
        {
            int frame;
            return GetDying(state, carrying, out frame);
        }

        /// <summary>
        /// Dying falls back to standing rather than to any movement state.
        /// </summary>
        public ISpriteFrame GetDying(AnimState state, bool carrying, out int frame)
        {
            if (this.dying == null || this.dying.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.dyingCarry ?? this.dying) : this.dying);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetPowerUp(AnimState state, bool carrying)
        {
            int frame;
            return GetPowerUp(state, carrying, out frame);
        }

        public ISpriteFrame GetPowerUp(AnimState state, bool carrying, out int frame)
        {
            if (this.powerUp == null || this.powerUp.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.powerUpCarry ?? this.powerUp) : this.powerUp);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetPowerDown(AnimState state, bool carrying)
        {
            int frame;
            return GetPowerDown(state, carrying, out frame);
        }

        /// <summary>
        /// Power-down is the one state played with reverse true, so GetFrame picks its frames from
        /// last to first as time advances.
        /// </summary>
        public ISpriteFrame GetPowerDown(AnimState state, bool carrying, out int frame)
        {
            if (this.powerDown == null || this.powerDown.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.powerDownCarry ?? this.powerDown) : this.powerDown);
                frame = GetFrame(state, anim, true);
                return anim[frame];
            }
        }


        public bool HasShoot { get { return (this.shoot != null && this.shoot.Count > 0); } }

        public ISpriteFrame GetShoot(AnimState state, bool carrying)
        {
            int frame;
            return GetShoot(state, carrying, out frame);
        }

        /// <summary>
        /// Shooting and rising fall back to GetIdle, which may in turn reach GetStanding.
        /// </summary>
        public ISpriteFrame GetShoot(AnimState state, bool carrying, out int frame)
        {
            if (this.shoot == null || this.shoot.Count == 0)
            {
                return GetIdle(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.shootCarry ?? this.shoot) : this.shoot);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetCurl(AnimState state, bool carrying)
        {
            int frame;
            return GetCurl(state, carrying, out frame);
        }

        /// <summary>
        /// Curl falls back to the ball animation, and ball falls back to standing.
        /// </summary>
        public ISpriteFrame GetCurl(AnimState state, bool carrying, out int frame)
        {
            if (this.curl == null || this.curl.Count == 0)
            {
                return GetBall(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.curlCarry ?? this.curl) : this.curl);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetRise(AnimState state, bool carrying)
        {
            int frame;
            return GetRise(state, carrying, out frame);
        }

        public ISpriteFrame GetRise(AnimState state, bool carrying, out int frame)
        {
            if (this.rise == null || this.rise.Count == 0)
            {
                return GetIdle(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.riseCarry ?? this.rise) : this.rise);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetBall(AnimState state, bool carrying)
        {
            int frame;
            return GetBall(state, carrying, out frame);
        }

        public ISpriteFrame GetBall(AnimState state, bool carrying, out int frame)
        {
            if (this.ball == null || this.ball.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.ballCarry ?? this.ball) : this.ball);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetRoll(AnimState state, bool carrying)
        {
            int frame;
            return GetRoll(state, carrying, out frame);
        }

        /// <summary>
        /// Roll, kick and both special phases fall back to GetMoving.
        /// </summary>
        public ISpriteFrame GetRoll(AnimState state, bool carrying, out int frame)
        {
            if (this.roll == null || this.roll.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.rollCarry ?? this.roll) : this.roll);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public bool HasKick { get { return (this.kick != null && this.kick.Count > 0); } }

        public ISpriteFrame GetKick(AnimState state, bool carrying)
        {
            int frame;
            return GetKick(state, carrying, out frame);
        }

        public ISpriteFrame GetKick(AnimState state, bool carrying, out int frame)
        {
            if (this.kick == null || this.kick.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.kickCarry ?? this.kick) : this.kick);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        /// <summary>
        /// Unlike HasCrouch, this checks only that the animation was found, so it can be true for
        /// one with zero frames, in which case GetSpecialWindUp still returns moving frames;
        /// HasSpecialEaseOut and HasWallSlide behave the same way.
        /// </summary>
        public bool HasSpecialWindUp { get { return (this.specialWindUp != null); } }

        public ISpriteFrame GetSpecialWindUp(AnimState state, bool carrying)
        {
            int frame;
            return GetSpecialWindUp(state, carrying, out frame);
        }

        public ISpriteFrame GetSpecialWindUp(AnimState state, bool carrying, out int frame)
        {
            if (this.specialWindUp == null || this.specialWindUp.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.specialWindUpCarry ?? this.specialWindUp) : this.specialWindUp);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public bool HasSpecialEaseOut { get { return (this.specialEaseOut != null); } }

        public ISpriteFrame GetSpecialEaseOut(AnimState state, bool carrying)
        {
            int frame;
            return GetSpecialEaseOut(state, carrying, out frame);
        }

        public ISpriteFrame GetSpecialEaseOut(AnimState state, bool carrying, out int frame)
        {
            if (this.specialEaseOut == null || this.specialEaseOut.Count == 0)
            {
                return GetMoving(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.specialEaseOutCarry ?? this.specialEaseOut) : this.specialEaseOut);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public bool HasWallSlide { get { return (this.wallSlide != null); } }

        public ISpriteFrame GetWallSlide(AnimState state, bool carrying)
        {
            int frame;
            return GetWallSlide(state, carrying, out frame);
        }

        public ISpriteFrame GetWallSlide(AnimState state, bool carrying, out int frame)
        {
            // A wall slide with no frames drops to GetFalling, not to a ground state.
            if (this.wallSlide == null || this.wallSlide.Count == 0)
            {
                return GetFalling(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.wallSlideCarry ?? this.wallSlide) : this.wallSlide);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        public ISpriteFrame GetButtSlide(AnimState state, bool carrying)
        {
            int frame;
            return GetButtSlide(state, carrying, out frame);
        }

        /// <summary>
        /// Butt slide falls back to GetCrouching, which ends at GetStanding; the constructor loads
        /// its carry variant from "cslide" or "ButtSlideCarry".
        /// </summary>
        public ISpriteFrame GetButtSlide(AnimState state, bool carrying, out int frame)
        {
            if (this.buttSlide == null || this.buttSlide.Count == 0)
            {
                return GetCrouching(state, carrying, out frame);
            }
            else
            {
                var anim = (carrying ? (this.buttSlideCarry ?? this.buttSlide) : this.buttSlide);
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        /// <summary>
        /// Slot 32 is shared by "emote32" and "pipe", and the constructor lets "pipe" win when both
        /// exist.
        /// </summary>
        public const int PipeEmoteIndex = 32;
        public ISpriteFrame GetEmote(AnimState state, bool carrying, int emoteIndex)
        {
            int frame;
            return GetEmote(state, carrying, emoteIndex, out frame);
        }

        /// <summary>
        /// Emotes have no carry variants: carrying matters only in the fallback to GetStanding.
        /// That fallback is used when the index has no entry, including any index outside 1 to 32,
        /// or when the animation has no frames.
        /// </summary>
        public ISpriteFrame GetEmote(AnimState state, bool carrying, int emoteIndex, out int frame)
        {
            PackedSpriteAnimation anim;
            if (this.emotes == null || !this.emotes.TryGetValue(emoteIndex, out anim) || anim.Count == 0)
            {
                return GetStanding(state, carrying, out frame);
            }
            else
            {
                frame = GetFrame(state, anim);
                return anim[frame];
            }
        }

        /// <summary>
        /// Set in the constructor before any lookup; GetAnimation reads both its Animations and its
        /// Events.
        /// </summary>
        public AnimationAtlas Atlas { get; protected set; }

        public int SizeX { get; protected set; }

        public int SizeY { get; protected set; }

        /// <summary>
        /// Always 0 for this sprite type.
        /// </summary>
        public int PowerUpFrames => 0;

        /// <summary>
        /// Fixed in the constructor from the walk animation's frame count.
        /// </summary>
        public bool IsHighFramerate => highFps;

        public bool CanMirror { get; set; }

        /// <summary>
        /// Primary atlas names, tried before the AnimType-based alt names; lookups also match them
        /// in any casing.
        /// </summary>
        const string idleKey = "idle";
        const string walkKey = "walk";
        const string skidKey = "skid";
        const string jumpKey = "jump";
        const string apexKey = "a";
        const string floatKey = "float";
        const string sinkKey = "sink";
        const string swimKey = "swim";
        const string spinKey = "spin";
        const string fallKey = "fall";
        const string crouchKey = "c";
        const string dyingKey = "ded"; // NSMBE animation naming
        const string dyingKeyAlt = "booped"; // NSMBU hardcoded naming
        const string walkCarryKey = "carry walk";
        const string jumpCarryKey = "c. jump";
        const string sinkCarryKey = "csink";
        const string swimCarryKey = "cswim";
        const string sinkAltCarryKey = "c. sink";
        const string swimAltCarryKey = "c. swim";
        const string spinCarryKey = "c. spin";
        const string idleCarryKey = "c. idle";
        const string kickKey = "kick";
        const string runKey = "run";
        const string runJumpKey = "jump2";
        const string shootKey = "fire";
        const string curlKey = "curl";
        const string riseKey = "rise";
        const string ballKey = "b";
        const string rollKey = "roll";
        const string preKey = "pre";
        const string postKey = "post";
        const string emoteKey = "emote";
        const string glideKey = "glide";
        const string djumpKey = "djump";
        const string wallSlideKey = "ws";
        const string buttSlideKey = "slide";
        const string buttSlideCarryKey = "cslide";
        const string pipeEmoteKey = "pipe";

        /// <summary>
        /// Keyed by (state, carrying). It holds only animations that were found, is filled by
        /// AddAnimToDict and is read by GetAnimationInfo.
        /// </summary>
        Dictionary<KeyValuePair<AnimType, bool>, PackedSpriteAnimation> animsByType;

        /// <summary>
        /// One plain and one carry animation per state. Any of them may be null, and each getter
        /// chooses among them through its fallback chain.
        /// </summary>
        PackedSpriteAnimation standing;
        PackedSpriteAnimation standingCarry;
        PackedSpriteAnimation idle;
        PackedSpriteAnimation idleCarry;
        PackedSpriteAnimation crouching;
        PackedSpriteAnimation crouchingCarry;
        PackedSpriteAnimation moving;
        PackedSpriteAnimation movingCarry;
        PackedSpriteAnimation skidding;
        PackedSpriteAnimation skiddingCarry;
        PackedSpriteAnimation jumping;
        PackedSpriteAnimation jumpingCarry;
        PackedSpriteAnimation doubleJump;
        PackedSpriteAnimation doubleJumpCarry;
        PackedSpriteAnimation apex;
        PackedSpriteAnimation apexCarry;
        PackedSpriteAnimation floating;
        PackedSpriteAnimation floatingCarry;
        PackedSpriteAnimation sink;
        PackedSpriteAnimation sinkCarry;
        PackedSpriteAnimation swim;
        PackedSpriteAnimation swimCarry;
        PackedSpriteAnimation spinning;
        PackedSpriteAnimation spinningCarry;
        PackedSpriteAnimation falling;
        PackedSpriteAnimation fallingCarry;
        PackedSpriteAnimation gliding;
        PackedSpriteAnimation glidingCarry;
        PackedSpriteAnimation running;
        PackedSpriteAnimation runCarry;
        PackedSpriteAnimation runJumping;
        PackedSpriteAnimation runJumpCarry;
        PackedSpriteAnimation runApex;
        PackedSpriteAnimation runApexCarry;
        PackedSpriteAnimation runFalling;
        PackedSpriteAnimation runFallCarry;
        PackedSpriteAnimation dying;
        PackedSpriteAnimation dyingCarry;
        PackedSpriteAnimation powerUp;
        PackedSpriteAnimation powerUpCarry;
        PackedSpriteAnimation powerDown;
        PackedSpriteAnimation powerDownCarry;
        PackedSpriteAnimation shoot;
        PackedSpriteAnimation shootCarry;
        PackedSpriteAnimation curl;
        PackedSpriteAnimation curlCarry;
        PackedSpriteAnimation rise;
        PackedSpriteAnimation riseCarry;
        PackedSpriteAnimation ball;
        PackedSpriteAnimation ballCarry;
        PackedSpriteAnimation roll;
        PackedSpriteAnimation rollCarry;
        PackedSpriteAnimation kick;
        PackedSpriteAnimation kickCarry;
        PackedSpriteAnimation specialWindUp;
        PackedSpriteAnimation specialWindUpCarry;
        PackedSpriteAnimation specialEaseOut;
        PackedSpriteAnimation specialEaseOutCarry;
        PackedSpriteAnimation wallSlide;
        PackedSpriteAnimation wallSlideCarry;
        PackedSpriteAnimation buttSlide;
        PackedSpriteAnimation buttSlideCarry;
        /// <summary>
        /// Emote animations keyed by slot 1 to 32; a slot whose animation was not found has no
        /// entry.
        /// </summary>
        Dictionary<int, PackedSpriteAnimation> emotes;

        bool highFps;

        /// <summary>
        /// Stored as passed to the constructor, null included, and handed out as the same array
        /// reference by DefaultPalettes.
        /// </summary>
        Palette[] defaultPalettes = null;
        public Palette[] DefaultPalettes => defaultPalettes;
    }
}
