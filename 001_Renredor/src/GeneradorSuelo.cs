/*
 * Builds a floor at Start as an ancho by largo grid of tile instances parented to this object.
 * Each cell randomly picks one of two prefabs.
 */
using UnityEngine;

public class GeneradorSuelo : MonoBehaviour
{
    public GameObject prefabSuelo1;
    public GameObject prefabSuelo2;
    public int ancho;
    public int largo;

    void Start()
    {
        GenerarSuelo();
    }
    void GenerarSuelo()
    {
        for (int index = 0; index < ancho; index++)
        {
            for (int i = 0; i < largo; i++)
            {
                GameObject prefabSeleccionado;
                
                // Elige aleatoriamente entre prefabSuelo1 y prefabSuelo2
                if (UnityEngine.Random.value < 0.5f)
                    prefabSeleccionado = prefabSuelo1;
                else
                    prefabSeleccionado = prefabSuelo2;
                
                // Calcula la posición
                Vector3 posicion = new Vector3(index * prefabSeleccionado.transform.localScale.x, 0, 
                    i * prefabSeleccionado.transform.localScale.z);
                Instantiate(prefabSeleccionado, posicion, Quaternion.identity, transform);
            }
        }
    }
    
    /// <summary>
    /// The box spans the whole grid and is sized from prefabSuelo1's scale only, with zero height.
    /// For example, ancho 10 at scale 2 gives a width of 20.
    /// </summary>
    void AgregarCollider()
    {
        // Calcula el tamaño del collider basado en el ancho y largo del suelo
        Vector3 tamañoCollider = new Vector3(ancho * prefabSuelo1.transform.localScale.x, 0, largo * prefabSuelo1.transform.localScale.z);
        BoxCollider boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.size = tamañoCollider;
    }
}
