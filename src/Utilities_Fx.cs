/*
 * Attached to an effect object. On Start it can schedule the object's destruction after a set
 * delay. It can also pick one of six colors at random and apply it as the start color of every
 * particle system in all_fx, so all of them share the same color.
 */
using UnityEngine;

public class Utilities_Fx : MonoBehaviour
{
    public ParticleSystem[] all_fx;
    public bool random_initial_color;
    /// <summary>
    /// Delay in seconds; zero or a negative value leaves the object alive.
    /// </summary>
    public float selfdestruct_in;

    void Start()
    {
        if (selfdestruct_in > 0)
        {
            Destroy(gameObject, selfdestruct_in);
        }

        if (random_initial_color)
        {
            // The integer overload excludes its upper bound, so col is 0 to 5 and every value hits
            // one of the six cases.
            int col = Random.Range(0, 6);
            int i = 0;
            switch (col)
            {
                case 0:
                    for (i = 0; i < all_fx.Length; i++)
                    {
                        all_fx[i].startColor = Color.cyan;
                    }
                    break;
                case 1:
                    for (i = 0; i < all_fx.Length; i++)
                    {
                        all_fx[i].startColor = Color.green;
                    }
                    break;
                case 2:
                    for (i = 0; i < all_fx.Length; i++)
                    {
                        all_fx[i].startColor = Color.magenta;
                    }
                    break;
                case 3:
                    for (i = 0; i < all_fx.Length; i++)
                    {
                        all_fx[i].startColor = Color.yellow;
                    }
                    break;
                case 4:
                    for (i = 0; i < all_fx.Length; i++)
                    {
                        all_fx[i].startColor = Color.blue;
                    }
                    break;
                case 5:
                    for (i = 0; i < all_fx.Length; i++)
                    {
                        all_fx[i].startColor = Color.red;
                    }
                    break;
            }
        }
    }
}
