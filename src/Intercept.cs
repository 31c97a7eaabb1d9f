/*
 * Static aiming and steering helpers. FirstOrderInterceptTime solves for when a shot of fixed
 * speed meets a target moving at constant relative velocity, and FirstOrderIntercept turns that
 * time into an aim point. The other two helpers test turning circles and measure the horizontal
 * angle to a direction.
 */
using UnityEngine;

public class Intercept
{
    /// <summary>
    /// Works in the shooter's frame, then offsets the target's current position by relative
    /// velocity times the intercept time; a time of 0 aims at the target's current position.
    /// </summary>
    public static Vector3 FirstOrderIntercept(
    Vector3 shooterPosition,
    Vector3 shooterVelocity,
    float shotSpeed,
    Vector3 targetPosition,
    Vector3 targetVelocity
    )
    {
        Vector3 targetRelativePosition = targetPosition - shooterPosition;
        Vector3 targetRelativeVelocity = targetVelocity - shooterVelocity;
        float t = FirstOrderInterceptTime(
            shotSpeed,
            targetRelativePosition,
            targetRelativeVelocity
        );
        return targetPosition + t * targetRelativeVelocity;
    }

    public static float FirstOrderInterceptTime(
        float shotSpeed,
        Vector3 targetRelativePosition,
        Vector3 targetRelativeVelocity
        )
    {
        float velocitySquared = targetRelativeVelocity.sqrMagnitude;
        if (velocitySquared < 0.001f)
            return 0f;

        // Intercept needs |p + v t| = s t, which squares to (|v|² − s²) t² + 2(v·p) t + |p|² = 0,
        // so a, b and c are its coefficients.
        float a = velocitySquared - shotSpeed * shotSpeed;

        //handle similar velocities
        if (Mathf.Abs(a) < 0.001f)
        {
            // With a near zero the quadratic collapses to b t + c = 0, so t = −c / b; a negative
            // result is clamped to 0.
            float t = -targetRelativePosition.sqrMagnitude /
                (
                    2f * Vector3.Dot(
                        targetRelativeVelocity,
                        targetRelativePosition
                    )
                );
            return Mathf.Max(t, 0f); //don't shoot back in time
        }

        float b = 2f * Vector3.Dot(targetRelativeVelocity, targetRelativePosition);
        float c = targetRelativePosition.sqrMagnitude;
        float determinant = b * b - 4f * a * c;

        if (determinant > 0f)
        { //determinant > 0; two intercept paths (most common)
            // Example: p = (10,0,0), v = (0,5,0), s = 13 give a = −144, b = 0, c = 100 and
            // determinant 57600, so t1 ≈ −0.83 and t2 ≈ 0.83; t2 is returned, as both target and
            // shot are then 10.83 units from the shooter.
            float t1 = (-b + Mathf.Sqrt(determinant)) / (2f * a),
                t2 = (-b - Mathf.Sqrt(determinant)) / (2f * a);
            if (t1 > 0f)
            {
                if (t2 > 0f)
                    return Mathf.Min(t1, t2); //both are positive
                else
                    return t1; //only t1 is positive
            }
            else
                return Mathf.Max(t2, 0f); //don't shoot back in time
        }
        else if (determinant < 0f) //determinant < 0; no intercept path
            return 0f;
        else //determinant = 0; one intercept path, pretty much never happens
            return Mathf.Max(-b / (2f * a), 0f); //don't shoot back in time
    }

    /// <summary>
    /// The radius works out to turnRate × speed, and the point counts only if it lies strictly
    /// inside one of two circles of that radius centred that far to either side of the mover.
    /// Example: turnRate 2 and speed 5 give radius 10.
    /// </summary>
    public static bool InTurningRadius(Transform mover, Vector3 target, float speed, float turnRate)
    {
        // Calculate circumference of turning circle (half circle in right forward forward right forward left)
        float circ = turnRate * Mathf.PI * 2; // Radians
        float timeForCircle = circ * speed; // Seconds
        float radius = timeForCircle / (2 * Mathf.PI);

        bool result = false;

        // Check right
        Vector3 rightCenter = mover.position + (-mover.right * radius);
        if (Vector3.Distance(target, rightCenter) < radius)
        {
            result = true;
        }

        // Check left
        Vector3 leftCenter = mover.position + (mover.right * radius);
        if (Vector3.Distance(target, leftCenter) < radius)
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Compares headings in the XZ plane only, ignoring height, and wraps the result to (−180,
    /// 180]; forward along +z with a target direction along +x gives +90.
    /// </summary>
    public static float DeltaDegrees(Transform mover, Vector3 targetDir)
    {
        float srcAngle = Mathf.Atan2(mover.forward.z, mover.forward.x);
        float dstAngle = Mathf.Atan2(targetDir.z, targetDir.x);

        float deltaAngle = (srcAngle - dstAngle);
        while (deltaAngle <= -Mathf.PI)
        {
            deltaAngle += 2 * Mathf.PI;
        }
        while (deltaAngle > Mathf.PI)
        {
            deltaAngle -= 2 * Mathf.PI;
        }
        return deltaAngle * Mathf.Rad2Deg;
    }
}
