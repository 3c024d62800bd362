// Stand-in for the PC2D platformer motors (PlatformerMotor2D, MovingPlatformMotor2D). Not their code and no
// physics: the motor walks by the input it is handed (normalizedXMovement times groundSpeed) plus its velocity,
// moving its transform each FixedUpdate; Jump raises onJump. What only physics could decide (grounded, corner,
// ladder, slipping, a landing) the host sets through the public fields and callbacks.
using System;
using UnityEngine;

public class PlatformerMotor2D : MonoBehaviour
{
    public enum LadderZone
    {
        Bottom,
        Middle,
        Top,
    }

    public Vector2 velocity;
    public float groundSpeed = 8f;
    public float normalizedXMovement;
    public float normalizedYMovement;
    public bool jumpingHeld;
    public bool facingLeft;
    public LayerMask movingPlatformLayerMask;
    public int additionalRaycastsPerSide;
    public float amountFallen;
    public float amountFastFallen;

    public Action onLanded;
    public Action onJump;
    public Action onSlipping;
    public Action onSlippingEnd;
    public Action onCornerJump;

    // Set by the host, as physics would.
    public bool grounded, onCorner, onLadder;

    public LadderZone ladderZone { get; private set; }

    public bool IsGrounded() => grounded;
    public bool IsOnCorner() => onCorner;
    public bool IsOnLadder() => onLadder;

    public void SetLadderZone(LadderZone zone) => ladderZone = zone;

    public void Jump() => onJump?.Invoke();

    private void FixedUpdate()
    {
        if (normalizedXMovement != 0) facingLeft = normalizedXMovement < 0;
        Vector2 walk = Vector2.right * (normalizedXMovement * groundSpeed);
        transform.position = transform.position + (Vector3)((velocity + walk) * Time.fixedDeltaTime);
    }
}

public class MovingPlatformMotor2D : MonoBehaviour
{
    public Vector2 velocity;
    public Vector2 position;
}
