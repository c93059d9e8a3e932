using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Destroys the object's component of type T, if it has one.
    /// </summary>
    public static void RemoveComponent<T>(this GameObject gameObject) where T : Component
    {
        if (gameObject.TryGetComponent(out T component))
            Object.Destroy(component);
    }

    /// <summary>
    /// Sets the active state, and the object's CanvasGroup when it has one.
    /// </summary>
    public static void SetGameObjectAndCanvasGroupState(this GameObject gameObject, bool active, float alpha, bool interactable, bool blocksRaycasts)
    {
        gameObject.SetActive(active);

        if (gameObject.TryGetComponent(out CanvasGroup canvasGroup))
        {
            canvasGroup.alpha = alpha;
            canvasGroup.interactable = interactable;
            canvasGroup.blocksRaycasts = blocksRaycasts;
        }
    }
}
