using UnityEngine;

public class SpellManager : MonoBehaviour
{
    //Referencia a tu prefab en el editor
    public GameObject prefab;

    //Método para instanciar tu prefab en una posición específica
    public void InstanciarPrefabEnPosicion()
    {
        Debug.Log(prefab.name);
        //Puedes cambiar la posición en función de tus necesidades
        Vector3 posicion = new Vector3(0f, 2f, 0f);

        //Instancia tu prefab en la posición definida
        Instantiate(prefab, posicion, Quaternion.identity);
    }
}
