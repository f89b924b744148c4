/*
 * Defines command kinds and a struct that holds one command's kind plus vector, integer, byte,
 * short and float payload fields.
 */
using Microsoft.Xna.Framework;

namespace Screens
{
    public enum COMMAND_TYPES
    {
        GRAB_BLOCK,
        GRAB_WEAP,
        DESTROY_BLOCK,
        PLACE_BLOCK,
        MOVE_INPUT,
        LOOK_INPUT,
        EFFECT,
        DAMAGE_OTHER,
        ORIENTATION,
        LOCATION,
        VELOCITY,
        IS_DEAD,
        SCORE,
        SHOW_FINAL,
        /// <summary>
        /// MAX_COMMAND is last, so its value equals the number of kinds listed before it.
        /// </summary>
        MAX_COMMAND,
    };

    public struct NetworkableCommands
    {
        public COMMAND_TYPES commandType;
        public Vector3 v3;
        public Vector2 v2;
        public int xPos;
        public int yPos;
        public int zPos;
        public byte b;
        public short s;
        public short s2;
        public float f;
    }

}
