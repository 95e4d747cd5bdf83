/*
 * Shakes the object around its starting local position. Every UpdateTime seconds it picks a random
 * target inside an ellipsoid sized by JitterAmount, and each frame it lerps toward that target by
 * LerpAmount, where 1 snaps straight to it.
 */
using UnityEngine;

public class Jitter : MonoBehaviour
{
    public Vector3 JitterAmount;
    public float UpdateTime;

    [ReadOnly]
    public float CurrentTime;
    
    [Range(0, 1)]
    public float LerpAmount = 1.0f;
    
    private Vector3 InitialPosition;
    public Vector3 targetPos;

    public void Awake()
    {
        InitialPosition = transform.localPosition;
    }

    public void LateUpdate()
    {
        CurrentTime += Time.deltaTime;
        if (CurrentTime > UpdateTime)
        {
            CurrentTime = 0f;
            var rand = Random.insideUnitSphere;
            // Each axis is scaled separately; for example, JitterAmount (0.1, 0, 0) moves the
            // object only along x, by up to ±0.1.
            Vector3 newPos = new Vector3(JitterAmount.x * rand.x, JitterAmount.y * rand.y, JitterAmount.z * rand.z);
            targetPos = InitialPosition + newPos;
        }

        transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, LerpAmount);
    }
}
