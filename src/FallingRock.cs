/*
 * A rock actor that kills the player with an Impact on trigger contact. Once fadeOut is set, it
 * stops killing, fades its material alpha to zero over fadeDuration and then destroys itself.
 */
using UnityEngine;

public class FallingRock : Actor
{

    MeshRenderer meshRenderer;

    protected override void OnAwake()
    {
        base.OnAwake();
        meshRenderer = GetComponent<MeshRenderer>();

        // The rock's rotation is set to -90 degrees about x on wake.
        transform.rotation = Quaternion.Euler(-90f, 0, 0);
        // A Squasher is added when the object lacks one, so squasher is never null after wake.
        squasher = GetComponent<Squasher>();
        if (!squasher)
        {
            squasher = gameObject.AddComponent<Squasher>();
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    void OnTriggerEnter(Collider other)
    {
        if (fadeOut)
        {
            return;
        }
        Player player = other.GetComponent<Player>();
        if (player != null)
        {
            player.Die(Wobbler.MethodOfDeath.Impact);
        }
    }

    public float fadeDuration = 2f;
    public bool fadeOut;
    float fadeTimer;
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (fadeOut == true)
        {
            fadeTimer += Time.deltaTime;
            Color c = meshRenderer.material.color;
            // Alpha falls linearly; with fadeDuration 2, alpha is 0.75 after 0.5 seconds.
            c.a = 1f - fadeTimer / fadeDuration;

            meshRenderer.material.color = c;
            if (fadeTimer > fadeDuration)
            {
                Destroy(gameObject);
            }
        }
    }
}
