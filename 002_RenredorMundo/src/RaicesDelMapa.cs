using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Renredor.Mundo
{
    /// <summary>Qué es el mapa entre las raíces de la escena, y cómo quitarlo sin perder lo que tenga
    /// componentes de verdad.</summary>
    public static class RaicesDelMapa
    {
        public const string Escena = "01_Main";

        public static readonly string[] NoSonMapa =
        {
            // La cámara, la interfaz y los gestores no son el mapa.
            "Main Camera", "EventSystem", "Canvas", "Managers",

            // Los contenedores que usa el juego.
            "Creatures", "SceneCreatureContainer", "SceneNpcContainer", "SceneItemContainer",
            "PlayesContainer", "ItemContainer", "ContainerManager", "Equipment",
        };

        public static bool EsMapa(GameObject raiz)
        {
            // Inactive roots are never map. Names must match an entry exactly, including case.
            return raiz != null && raiz.activeSelf && System.Array.IndexOf(NoSonMapa, raiz.name) < 0;
        }

        /// <summary>Las raíces activas de la escena que son mapa.</summary>
        public static List<GameObject> Raices(Scene escena)
        {
            var salida = new List<GameObject>();
            foreach (GameObject raiz in escena.GetRootGameObjects())
                if (EsMapa(raiz)) salida.Add(raiz);
            return salida;
        }

        /// <summary>Si el objeto tiene algún componente que no sea Transform, malla o collider, o un script
        /// activo.</summary>
        public static bool TieneAlgoMas(GameObject objeto)
        {
            foreach (Component c in objeto.GetComponents<Component>())
            {
                // Skips null entries, such as components whose script is missing.
                if (c == null) continue;
                if (c is Transform || c is MeshFilter || c is MeshRenderer || c is Collider) continue;

                var comportamiento = c as MonoBehaviour;
                // Any other component keeps the object, enabled or not. A disabled MonoBehaviour
                // does not.
                if (comportamiento == null || comportamiento.enabled) return true;
            }
            return false;
        }

        /// <summary>Si el propio objeto o alguno de sus antepasados tiene algo más que malla.</summary>
        public static bool SeQueda(Transform t)
        {
            for (Transform actual = t; actual != null; actual = actual.parent)
                if (TieneAlgoMas(actual.gameObject)) return true;
            return false;
        }

        /// <summary>Los objetos bajo la raíz (o la propia raíz) que tienen algo más que malla. No se baja
        /// por debajo de uno de ellos.</summary>
        public static List<GameObject> QueSeQuedan(GameObject raiz)
        {
            var quedan = new List<GameObject>();
            var cola = new Stack<Transform>();
            cola.Push(raiz.transform);
            while (cola.Count > 0)
            {
                Transform actual = cola.Pop();
                // The search stops at a kept object, so its children stay under it.
                if (TieneAlgoMas(actual.gameObject)) quedan.Add(actual.gameObject);
                else for (int i = 0; i < actual.childCount; i++) cola.Push(actual.GetChild(i));
            }
            return quedan;
        }

        /// <summary>Quita las raíces del mapa: lo que tiene algo más se saca a la raíz de la escena y se
        /// queda, y la raíz se destruye o se desactiva. Una raíz que tiene algo más ella misma se queda.</summary>
        public static void Quitar(Scene escena, bool destruir, out List<GameObject> quitadas, out List<GameObject> quedan)
        {
            quitadas = new List<GameObject>();
            quedan = new List<GameObject>();
            foreach (GameObject raiz in Raices(escena))
            {
                List<GameObject> dentro = QueSeQuedan(raiz);
                // A root that keeps itself is left as it is and is neither moved nor listed as
                // removed.
                if (dentro.Contains(raiz)) { quedan.Add(raiz); continue; }

                foreach (GameObject d in dentro)
                {
                    // This must run before the root is destroyed or deactivated, or the kept
                    // object would go with it. Passing true keeps its world position.
                    d.transform.SetParent(null, true);
                    quedan.Add(d);
                }

                // Destroyed roots are not added to quitadas; only deactivated ones are.
                if (destruir) Object.DestroyImmediate(raiz);
                else { raiz.SetActive(false); quitadas.Add(raiz); }
            }
        }
    }
}
