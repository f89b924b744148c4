/*
 * Numbers object groups from 0 to 9; MAX_GROUP, at 10, equals the group count.
 */
namespace MapTools
{
    enum OBJECT_GROUPS
    {
        WALLS=0,
        PLAYER=1, 
        ENEMY=2,
        PLAYER_BULLET=3,
        ENEMY_BULLET=4,
        PLAYER_PICKUP=5,
        ENEMY_PICKUP=6,
        PLAYER_ZONE=7,
        ENEMY_ZONE=8,
        VISUAL_CUE=9,
        MAX_GROUP=10
    }
}
