using UnityEngine;

/// <summary>
/// Base object that persists across scene loads once Start has run.
/// </summary>
public class ManagerBase : MonoBehaviour
{
  // Use this for initialization
  void Start()
  {
    DontDestroyOnLoad(gameObject);
  }

  // Update is called once per frame
  void Update()
  {

  }
}
