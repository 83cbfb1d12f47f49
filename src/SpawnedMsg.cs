/*
 * Floating text message: its Text is set once, then each frame it rises 50 units per second and
 * loses 0.25 alpha per second, destroying its parent once nearly transparent, about four seconds
 * from full alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnedMsg : MonoBehaviour {

    Text textComponent;

    void Awake()
    {
        textComponent = GetComponent<Text>();
    }

    void Start()
    {

    }

    public void SetSkinName(string newName)
    {
        textComponent.text = "Removed " + newName + ".";
    }

    public void SetMessage(string msg)
    {
        textComponent.text = msg;
    }

    void Update()
    {
        transform.position += Vector3.up * Time.deltaTime * 50;
        Color oldColor = textComponent.color;
        oldColor.a -= Time.deltaTime * 0.25f;
        textComponent.color = oldColor;
        if(oldColor.a <= 0.001f)
        {
            Destroy(transform.parent.gameObject);
        }
    }
}
