// Stand-in for the SG pooling plugin's ResourceManager singleton: a plain object that is made on
// first use and kept across scene loads; it pools nothing.
using UnityEngine;

namespace SG
{
    public class ResourceManager : MonoBehaviour
    {
        static ResourceManager instance;

        public static ResourceManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("ResourceManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<ResourceManager>();
                }
                return instance;
            }
        }
    }
}
