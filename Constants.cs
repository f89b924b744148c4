/// <summary>
/// Holds tunable static values for player movement physics, such as gravity, speed caps,
/// acceleration, friction and jump settings; none are readonly, so any code can change them.
/// </summary>
public static class Constants
{
    public static float TERMINAL_VELOCITY = 3200;
    public static float GRAVITY = 4700;
    public static float MAX_RUN_SPEED = 1200;
    public static float PLAYER_ACCEL = 12000;
    public static float GROUND_FRIC = 7000;
    public static float JUMP_HOLD_TIME = 1000; 
    public static float GRAVITY_SCALER = 0.4f;
    public static float JUMP_VEL = 1400;
    public static float AIR_PLAYER_ACCEL = 12000;
    public static float AIR_FRIC = 7000;
    public static float EDGE_FORGIVENESS = 0;
}
