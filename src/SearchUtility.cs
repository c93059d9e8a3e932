/*
 * Returns every GameObject whose name exactly matches the given name, collected depth-first with
 * each parent before its children. With atCityOnly set and an active object named "City-Maker"
 * present, only that object's subtree is searched; otherwise every root of the active scene is
 * searched. An empty array means no match.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;


public static class SearchUtility
{
    public static GameObject[] FindAllObjectsByName(string targetName, bool atCityOnly = true)
    {
        Transform searchRoot = null;

        // 查找 "City-Maker"（可以用 FindGameObjectsWithTag("City-Maker") 更安全）
        if (atCityOnly && GameObject.Find("City-Maker") != null)
        {
            searchRoot = GameObject.Find("City-Maker").transform;
        }

        List<GameObject> results = new List<GameObject>();

        if (searchRoot != null)
        {
            // 🔹 只在 "City-Maker" 下递归搜索
            SearchRecursively(searchRoot, targetName, results);
        }
        else
        {
            // 🔹 遍历整个 Hierarchy，递归查找
            foreach (GameObject rootObject in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                // Iterating a Transform yields its direct children, inactive ones included, so
                // matches are not limited to active objects.
                SearchRecursively(rootObject.transform, targetName, results);
            }
        }

        return results.ToArray();
    }

    // ✅ 递归查找子物体
    private static void SearchRecursively(Transform current, string targetName, List<GameObject> results)
    {
        // Plain string equality is case-sensitive, and the starting object itself is tested too.
        if (current.name == targetName)
        {
            results.Add(current.gameObject);
        }

        foreach (Transform child in current)
        {
            SearchRecursively(child, targetName, results);
        }
    }
}
