using UnityEngine;

/// <summary>
/// Parks editor widgets that are not shown under an inactive object, made on first use.
/// </summary>
public static class WidgetPool
{
    private static Transform _pool;

    public static Transform pool
    {
        get
        {
            if (_pool == null)
            {
                GameObject poolObject = new GameObject("WidgetPool");
                poolObject.SetActive(false);
                _pool = poolObject.transform;
            }

            return _pool;
        }
    }
}
