/// <summary>
/// Serializable counts of resources: class-specific items, rename cards, 灵魂石 stored as long, keys,
/// 情绪价值 with a default cap of 200, and gathered materials.
/// </summary>
[System.Serializable]
public class 资源存档类{
    public int 主教_圣水;
    public int 主教_曲奇;
    public int 冰法师_冰晶蝴蝶;
    public int 冰法师_魔镜;
    public int 狂战士_汉堡;
    public int 狂战士_麻绳;
    public int 忍者_艾草;
    public int 忍者_铁甲将军;
    public int 猎人_宠物摇铃;
    public int 猎人_钓鱼竿;
    public int 改名卡;
    public long  灵魂石;
    public int 简历;
    public int 遗迹钥匙;
    public int 情绪价值;
    public int 情绪价值上限 = 200;  // 情绪价值上限，默认200

    // 采集资源
    public int 树枝;
    public int 松木;
    public int 橡木;
    public int 胡桃;
    public int 银木;
    public int 水;
    public int 废料;
}
