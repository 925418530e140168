/*
 * Holds the text and icon references of the skill comparison tooltip, which 技能加点管理 fills in. It
 * also spreads two text blocks over a fixed height and plays a small pop when shown.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class 技能对比提示 : MonoBehaviour
{
    public TextMeshProUGUI 技能名字;

    public TextMeshProUGUI 消耗;

    public Image 消耗图标;

    public Sprite 钻石;
    public Sprite 金币;

    public TextMeshProUGUI 等级需求;

    public TextMeshProUGUI 原技能描述;
    public TextMeshProUGUI 升级后技能描述;

    public TextMeshProUGUI 原技能等级;
    public TextMeshProUGUI 升级后技能等级;
    public TextMeshProUGUI 技能类型;

    public TMP_Text textComponent1;
    public TMP_Text textComponent2;

    public void UpdateSpacing1()
    {
        // The first mesh update makes textInfo.lineCount current; spacing becomes 320 divided by
        // that count, e.g. 4 lines give 80, and the second update applies it.
        textComponent1.ForceMeshUpdate();
        int lineCount = textComponent1.textInfo.lineCount;
        float line777height = 320;
        textComponent1.lineSpacing = line777height / lineCount;
        textComponent1.ForceMeshUpdate();
    }

    public void UpdateSpacing2()
    {
        textComponent2.ForceMeshUpdate();
        int lineCount = textComponent2.textInfo.lineCount;
        float line777height = 320;
        textComponent2.lineSpacing = line777height / lineCount;
        textComponent2.ForceMeshUpdate();
    }

    private void OnEnable()
    {
        // Each time the tooltip is shown it resets to 1.2 scale, then tweens to 1.3 and back to
        // 1.2, taking 0.1 s for each step.
        transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
        Sequence sequence = DOTween.Sequence();

        sequence.Append(transform.DOScale(1.3f, 0.1f));
        sequence.Append(transform.DOScale(1.2f, 0.1f));
    }
}
