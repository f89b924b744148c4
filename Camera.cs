/*
 * Turns right-stick input into yaw and pitch, builds a world matrix from the position and those
 * angles, and uses its inverse as the view matrix. Forward, Right and the Move methods read the
 * world matrix from the last SetMatrices call, so SetMatrices must follow Update before the new
 * angles take effect for moving or drawing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class Camera
{
    private float yaw;
    private float pitch;
    private bool isChaseCameraMode;
    private Vector3 offsetFromChaseTarget;
    private float distanceToTarget;
    private bool transformOffset;

    /// <summary>
    /// The angles go through their properties, so they are wrapped and clamped here; ViewMatrix and
    /// WorldMatrix stay default until SetMatrices runs.
    /// </summary>
    public Camera(Vector3 pos, float s, float p, float y, Matrix projMatrix)
    {
        Position = pos;
        Speed = s;
        Yaw = y;
        Pitch = p;
        ProjectionMatrix = projMatrix;
    }

    public Vector3 Position { get; set; }

    public float Yaw
    {
        get { return yaw; }
        // WrapAngle keeps yaw within -π to π: 4 radians is stored as about -2.28.
        set { yaw = MathHelper.WrapAngle(value); }
    }

    public float Pitch
    {
        get { return pitch; }
        set
        {
            // The cap of 0.99·π/2 is about 1.555 radians.
            pitch = value;
            //angle is kept a little under 90 degrees either way
            if (pitch > MathHelper.PiOver2 * 0.99f)
                pitch = MathHelper.PiOver2 * 0.99f;
            else
                if (pitch < -MathHelper.PiOver2 * 0.99f)
                    pitch = -MathHelper.PiOver2 * 0.99f;
        }
    }

    public float Speed { get; set; }
    public Matrix ViewMatrix { get; private set; }
    public Matrix ProjectionMatrix { get; set; }
    public Matrix WorldMatrix { get; private set; }
    

    public void DeactivateChaseCameraMode()
    {
        isChaseCameraMode = false;
    }

    public bool UseMovementControls = true;


    /// <summary>
    /// Before the first SetMatrices the world matrix is all zeros, so this moves nothing.
    /// </summary>
    public void MoveForward(float distance)
    {
            Position += WorldMatrix.Forward * distance;
    }

    public Vector3 Forward
    {
        get { return WorldMatrix.Forward; }
    }
    public Vector3 Right
    {
        get { return WorldMatrix.Right; }
    }

    public void MoveRight(float distance)
    {
            Position += WorldMatrix.Right * distance;
    }

    public void MoveUp(float distance)
    {
            Position += new Vector3(0, distance, 0);
    }

    public bool InvertPitch
    {
        get;
        set;
    }

    public float Sensitivity
    {
        get;
        set;
    }

    /// <summary>
    /// Applies a deadzone to the squared length: magnitude = max(0, len² - 0.09) / 0.91. A length
    /// of 0.3 gives 0, a full push gives 1, and 0.5 gives about 0.18. The direction is then negated
    /// and scaled by 0.6 + 2·Sensitivity, which gives -1.6 at full push when Sensitivity is 0.5.
    /// </summary>
    public Vector2 ProcessedRightStick()
    {
        float deadzone=0f;
        const float STICK_DEADZONE = 0.3f;
        Vector2 stickPos = ControlManager.RightStick(ControlManager.ActiveMenuIndex);
        float magnitude = System.Math.Max(deadzone, stickPos.LengthSquared() - STICK_DEADZONE * STICK_DEADZONE) / (1 - STICK_DEADZONE * STICK_DEADZONE);
        
        // Returning before Normalize means a centered stick is never normalized.
        if (magnitude == 0)
            return new Vector2(0, 0); 
            
        Vector2 normal = Vector2.Normalize(ControlManager.RightStick(ControlManager.ActiveMenuIndex));
        //take magnitude out and then collapse it into one float magnitude between 0 and 1
        Vector2 processedStick = normal * magnitude * -(0.6f + (2f * Sensitivity));
        return processedStick;
    }
    /// <summary>
    /// makes yaw and pitch and new world matrix according to the the time held
    /// </summary>
    /// <param name="gameTime"></param>
    public void Update(TimeTracker gameTime)
    {


        // Stick output is scaled by the frame fraction. The backing fields are written directly,
        // so the setters' wrap and clamp do not run, and pitch is held by the ±1.2 radian clamp
        // below.
        yaw += ProcessedRightStick().X * gameTime.FractionOfSecond;

        if (InvertPitch)
            pitch += ProcessedRightStick().Y * gameTime.FractionOfSecond;
        else
            pitch -= ProcessedRightStick().Y * gameTime.FractionOfSecond;

        //PITCH: assuming the following:		
        //  - top limit = -1.2
        //  - bottom limit = 1.2
        const float CAP = 1.2f; // can't see above this much (stops at the predetermined angle)
        if (pitch < -CAP)
            pitch = -CAP;
        if (pitch > CAP)
            pitch = CAP;
    }

    public void SetMatrices()
    {
        // Rotation comes before translation, so the camera turns about its own position; the
        // inverse maps world space into camera space for ViewMatrix.
        WorldMatrix = Matrix.CreateFromYawPitchRoll(Yaw, Pitch, 0);
        WorldMatrix *= Matrix.CreateTranslation(Position);
        ViewMatrix = Matrix.Invert(WorldMatrix);
    }
}
