/*
 * An enemy that claims its starting grid cell with the game grid at start and otherwise behaves as
 * its base.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class CylinderItem : Enemy, IOverlappable
{

    protected override void OnAwake( )
    {
        base.OnAwake( );
    }

    protected override void OnStart( )
    {
        base.OnStart( );
        Game.grid.TakePos( transform.position, this );
    }

    protected override void OnUpdate( )
    {
        base.OnUpdate( );
    }

}
