/*
 * Fades out and then removes an area-of-effect ground decal: init places, scales and tints it, and
 * each Update lowers its remaining time and sets the material alpha to the fraction that is left.
 */
using UnityEngine;

public class AoeImpactDecal : MonoBehaviour
{
    public Material friendlyMaterial;
    public Material enemyMaterial;


    private float decay;
    private float totalDecal;


    void Start()
    {
    }


    void Update()
    {
        decay -= Time.deltaTime;
        if (decay < 0)
        {
            Destroy(gameObject);
        }

        MeshRenderer mr = GetComponent<MeshRenderer>();
        Color c = mr.material.color;
        // Alpha is the fraction of time left; with decalTime 2, after 0.5 s it is 1.5 / 2 = 0.75.
        c.a = decay/ totalDecal;
        mr.material.color = c;
    }


    public void init(Vector3 position, float range, bool isSecondPlayer, float decalTime)
    {
        transform.position = position;
        this.decay = decalTime;
        this.totalDecal = decay;
        transform.localScale = new Vector3(range, range * 0.8f, 1);
        MeshRenderer mr = GetComponent<MeshRenderer>();
        if (mr == null)
        {
            Debug.Log("Decal is missing mesh renderer");
            return;
        }
        // A copy of the chosen material is assigned so that the alpha fade changes only this
        // decal.
        if (isSecondPlayer)
        {
           mr.material= Instantiate(enemyMaterial);
        }
        else
        {
            mr.material = Instantiate(friendlyMaterial);
        }
    }
}
