/// <summary>
/// Builds the description from level × 10 + 20, so level 3 shows 50.
/// </summary>
public class 分身精通:被动技能
{
    public override void 生成主描述()
    {
        int 最终数值 = 等级 * 10 + 20;
        string 翻译后文本 = string.Format(I2.Loc.LocalizationManager.GetTranslation("技能_分身精通描述"), 最终数值);
        主描述 = 翻译后文本;
    }

}
