/*
 * Speed multiplier kept as two float factors. The base factor is scaled by arithmetic, and the
 * custom factor is carried along unchanged. The effective speed is their product, read by
 * converting to double or float.
 */
namespace RalsaFen.Entities;

public readonly struct SpeedScalar
{
    /// <summary>
    /// Only this factor changes under * and /.
    /// </summary>
    public readonly float BaseScalar;
    public readonly float CustomScalar;

    public SpeedScalar(double baseScalar, double customScalar = 1) : this((float)baseScalar, (float)customScalar)
    {
    }

    public SpeedScalar(float baseScalar, float customScalar)
    {
        BaseScalar = baseScalar;
        CustomScalar = customScalar;
    }

    #region Mathemagics
    /// <summary>
    /// Example: 2 * (0.5, 3) gives (1, 3), whose effective value is 3.
    /// </summary>
    public static SpeedScalar operator *(float lhs, SpeedScalar rhs)
    {
        return new SpeedScalar(lhs * rhs.BaseScalar, rhs.CustomScalar);
    }

    /// <summary>
    /// The double product goes through the double constructor and is narrowed back to float.
    /// </summary>
    public static SpeedScalar operator *(double lhs, SpeedScalar rhs)
    {
        return new SpeedScalar(lhs * rhs.BaseScalar, rhs.CustomScalar);
    }

    public static SpeedScalar operator *(SpeedScalar lhs, float rhs)
    {
        return new SpeedScalar(lhs.BaseScalar * rhs, lhs.CustomScalar);
    }

    public static SpeedScalar operator *(SpeedScalar lhs, double rhs)
    {
        return new SpeedScalar(lhs.BaseScalar * rhs, lhs.CustomScalar);
    }

    /// <summary>
    /// Divides the number by the base factor. Example: 1 / (0.5, 3) gives (2, 3).
    /// </summary>
    public static SpeedScalar operator /(float lhs, SpeedScalar rhs)
    {
        return new SpeedScalar(lhs / rhs.BaseScalar, rhs.CustomScalar);
    }

    public static SpeedScalar operator /(double lhs, SpeedScalar rhs)
    {
        return new SpeedScalar(lhs / rhs.BaseScalar, rhs.CustomScalar);
    }

    public static SpeedScalar operator /(SpeedScalar lhs, float rhs)
    {
        return new SpeedScalar(lhs.BaseScalar / rhs, lhs.CustomScalar);
    }

    public static SpeedScalar operator /(SpeedScalar lhs, double rhs)
    {
        return new SpeedScalar(lhs.BaseScalar / rhs, lhs.CustomScalar);
    }

    /// <summary>
    /// Lets a tuple such as (0.5, 1) be used wherever a SpeedScalar is expected.
    /// </summary>
    public static implicit operator SpeedScalar((double BaseScalar, double CustomScalar) scalar) => new SpeedScalar(scalar.BaseScalar, scalar.CustomScalar);

    public static implicit operator double(SpeedScalar scalar)
    {
        // Effective speed. Example: (0.5, 1) converts to 0.5.
        return scalar.BaseScalar * scalar.CustomScalar;
    }

    public static explicit operator float(SpeedScalar scalar)
    {
        return scalar.BaseScalar * scalar.CustomScalar;
    }
    #endregion
}
