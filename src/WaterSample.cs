/*
 * Scrolls a water material's wave offset each frame from its WaveSpeed vector, the time and
 * _WaveScale. The material is shared, so every renderer using it moves together.
 */
using UnityEngine;

public class WaterSample : MonoBehaviour {
    Renderer r;
    Material mat; // 保存共享材质

    void Start () {
		r = GetComponent<Renderer>();
        if (r) // 检查是否附加了Renderer
        {
            mat = r.sharedMaterial; // 获取共享材质
        }
    }
	
	void Update () {
        if (!r) return; // 确保有有效的Renderer
        if (!mat) return; // 确保有有效的材质

        Vector4 v = mat.GetVector("WaveSpeed"); // 获取当前的波速

        float t = Time.time / 20.0f; // 模拟时间变化
        Vector4 o = (v * (t * mat.GetFloat("_WaveScale")));
        // Repeat wraps each component into [0, 1): 2.3 becomes 0.3 and -0.25 becomes 0.75.
        Vector4 o1 = new Vector4(Mathf.Repeat(o.x, 1), Mathf.Repeat(o.y, 1), Mathf.Repeat(o.z, 1), Mathf.Repeat(o.w, 1));
        mat.SetVector("_WaveOffset", o1); // 更新材质的波偏移
    }
}
