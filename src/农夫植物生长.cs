/*
 * Steps a plant's sprite through five growth stages spread evenly over 总生长时间. A sixth harvested
 * sprite is shown on request.
 */
using UnityEngine;

public class 农夫植物生长 : MonoBehaviour
{
    [Header("玉米生长阶段Sprite")]
    public Sprite 阶段1_幼苗;
    public Sprite 阶段2_发芽;
    public Sprite 阶段3_生长;
    public Sprite 阶段4_成熟前;
    public Sprite 阶段5_成熟;
    public Sprite 阶段6_采集后;

    [Header("生长参数")]
    public float 总生长时间 = 300f;

    private SpriteRenderer spriteRenderer;
    private float 已生长时间 = 0f;
    private int 当前阶段 = 1;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
        更新Sprite(1);
    }

    private void Update()
    {
        已生长时间 += Time.deltaTime;
        // Stage is floor(elapsed / total × 5) + 1, clamped to 1–5; with a total of 7 s, at 3 s
        // floor(2.14) + 1 gives stage 3.
        int 阶段 = Mathf.Clamp(Mathf.FloorToInt(已生长时间 / 总生长时间 * 5f) + 1, 1, 5);
        if (阶段 != 当前阶段)
        {
            当前阶段 = 阶段;
            更新Sprite(当前阶段);
        }
    }

    public void 显示采集后()
    {
        // Once growth is complete, Update keeps computing stage 5, which matches the current
        // stage, so this sprite is not overwritten.
        更新Sprite(6);
    }

    private void 更新Sprite(int 阶段)
    {
        if (spriteRenderer == null) return;
        switch (阶段)
        {
            case 1: spriteRenderer.sprite = 阶段1_幼苗; break;
            case 2: spriteRenderer.sprite = 阶段2_发芽; break;
            case 3: spriteRenderer.sprite = 阶段3_生长; break;
            case 4: spriteRenderer.sprite = 阶段4_成熟前; break;
            case 5: spriteRenderer.sprite = 阶段5_成熟; break;
            case 6: spriteRenderer.sprite = 阶段6_采集后; break;
        }
    }

    public void 设置生长时间(float 秒数)
    {
        // Changes only the duration; time already grown is kept, so the stage is recomputed
        // against the new total.
        总生长时间 = 秒数;
    }
}
