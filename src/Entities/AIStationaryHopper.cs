/*
 * Makes an entity hop in place. While it is grounded, the routine turns game time into whole 60 Hz
 * frames. Once IdleFrames have passed, it launches the entity upward with a speed scaled by
 * HopStrength. While rising it watches for vertical speed to reach zero, and at that point calls
 * the optional peak callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RalsaFen.Entities;

class AIStationaryHopper : BaseAI
{
    public double HopStrength { get; set; }
    public bool FacePlayer { get; set; }
    public int IdleFrames { get; set; }

    Action? OnPeakJump;

    public AIStationaryHopper(Entity parent, bool facePlayer = true,
        double hopStrength = 1, int idleFrames = 60, Action? PeakJumpAction = null)
        : base(parent)
    {
        FacePlayer = facePlayer;
        HopStrength = hopStrength;
        IdleFrames = idleFrames;
        OnPeakJump = PeakJumpAction;
    }

    bool bRising = false;

    protected override IEnumerable<int> Routine()
    {
        TimeSpan accumulator = TimeSpan.Zero;
        TimeSpan frameTime = TimeSpan.FromSeconds(1.0 / 60.0);
        int idleFrames = 0;

        while (true)
        {
            accumulator += Time.GameElapsed;
            // Leftover ticks shorter than one frame stay in the accumulator, so uneven frame times
            // still add up exactly: a 10 ms step counts 0 frames, and a following 20 ms step
            // counts 1 frame with about 3.3 ms left over.
            int frameCount = (int)(accumulator.Ticks / frameTime.Ticks);
            accumulator = TimeSpan.FromTicks(accumulator.Ticks % frameTime.Ticks);

            if (Parent.Jumping is false)
            {
                bRising = false;
                idleFrames += frameCount;
                if(idleFrames >= IdleFrames)
                {
                    bRising = true;
                    // Negative Y is upward, so HopStrength 2 gives SpeedY -0.1.
                    Parent.SpeedY = -0.05 * HopStrength;
                    Parent.Jumping = true;
                    idleFrames = 0;
                }
            }
            else if (bRising)
            {
                if(Parent.SpeedY >= 0) // Peak of jump
                {
                    if(OnPeakJump is not null)
                        OnPeakJump();
                    // Clearing bRising makes the callback fire only once per hop.
                    bRising = false;
                }
            }
            yield return 1;
        }
    }
}
