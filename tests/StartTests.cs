/*
 * Runs the whole program through 启动.运行, feeding it newline-separated command lines from a
 * StringReader and capturing everything it prints in a StringWriter. Each test then reads that
 * captured screen text, or the game state and ES3 save the run left behind. The commands seen here
 * are Object.Method calls (some with an argument), wait, hold/key/release, set and click.
 */
using System.IO;
using Xunit;

/// The program's start: the README's session, fed as typed lines.
public class StartTests : GameTest
{
    [Fact]
    public void README的会话_新游戏进入精灵之森_波次推进_退出时存档()
    {
        var 输出 = new StringWriter();
        // Creates a save in slot 0, makes a character and starts the adventure; the final wait 60
        // gives the battle time to run before input ends.
        启动.运行(new StringReader(
            "标题画面.Click_开始游戏\n存档.新建存档 0\n创建角色预制体#1.Click_创建角色\n开始冒险.Click_开始冒险\nwait 60\n"), 输出);

        string 屏幕 = 输出.ToString();
        Assert.Contains("关卡文本: EasyElf Forest 1-1", 屏幕);
        // Either a later wave of 1-1 or the next stage 1-2 proves progress, so the test passes
        // however far the run got.
        Assert.Matches(@"波次文本: Wave [2-5]/5|关卡文本: EasyElf Forest 1-2", 屏幕);   // waves were beaten
        Assert.Matches(@"经验数字: [1-9]\d*/|  等级: [2-9]", 屏幕);      // the hero earned experience
        Assert.True(UnityEngine.Engine.HasQuit);
        // The save is read after the run has quit, so it holds what was written on the way out.
        存档类 存档 = ES3.Load<存档类>("Save0");
        Assert.Single(存档.玩家区);
        Assert.True(存档.金币 > 0);
    }

    [Fact]
    public void 标题卡悬停职业和技能_提示框显示职业名不抛()
    {
        var 输出 = new StringWriter();
        启动.运行(new StringReader("标题画面.Click_开始游戏\n存档.新建存档 0\n职业文本#0.鼠标进入\n职业文本#0.鼠标离开\n技能图标UI#0.鼠标进入\n"), 输出);

        // Cutting at the hover's echoed command keeps earlier screens' 格1 rows out of the match.
        string 屏幕 = 输出.ToString(), 悬停 = 屏幕.Substring(屏幕.IndexOf("> 职业文本#0.鼠标进入"));
        // Takes the first 格1 row after the hover; if none matches, the group value is "", which
        // the next assert rejects.
        string 职业 = System.Text.RegularExpressions.Regex.Match(悬停, "  格1: (.+)\n").Groups[1].Value;
        Assert.NotEqual("", 职业);
        Assert.False(UnityEngine.GameObject.Find("通用UI").transform.Find("职业提示框").gameObject.activeSelf);
        // The skill tooltip's class row names the card's career.
        Assert.Contains("\n  名: " + 职业 + "\n", 悬停.Substring(悬停.IndexOf("> 技能图标UI#0")));
        // No line marked "  ! " may appear anywhere after the hover, including the skill icon's
        // hover.
        Assert.DoesNotContain("  ! ", 悬停);
    }

    [Fact]
    public void 按键行_按住Ctrl再轻按F5_设置记下老板键()
    {
        var 输出 = new StringWriter();
        启动.运行(new StringReader("控件.Click_设置\n设置UI.开始捕获老板键\nhold LeftControl\nkey F5\nrelease LeftControl\n"), 输出);

        // The echoed "> key F5" must be followed directly by the text row, so it is the F5 tap
        // while Ctrl is held that records the combination.
        Assert.Contains("> key F5\n  老板键文本: LeftControl+F5\n", 输出.ToString());
    }

    [Fact]
    public void 设值行_语言下拉框选法语_选择语言后切换并存下()
    {
        // The set line puts index 6 into the 本地化 dropdown, and the click applies it; the asserts
        // show that index is French.
        启动.运行(new StringReader("set 本地化 6\n标题画面.Click_选择语言\n"), new StringWriter());

        Assert.Equal("French", I2.Loc.LocalizationManager.CurrentLanguage);
        Assert.Equal(存档.语言.法语, GamePlay.Instance.语言);
        Assert.Equal(存档.语言.法语, ES3.Load<存档.语言>("语言"));   // saved at quit, over the first start's system language
    }

    [Fact]
    public void 新游戏打开家园_点第一块木牌开垦建筑地()
    {
        var 输出 = new StringWriter();
        启动.运行(new StringReader(
            "标题画面.Click_开始游戏\n存档.新建存档 0\n创建角色预制体#1.Click_创建角色\n开始冒险.Click_开始冒险\n控件.Click_家园\nclick 建筑槽\n"), 输出);

        Assert.True(家园系统.家园管理器.Instance.是否显示);
        Assert.Contains("提示: Building plot cleared for 2,000 gold", 输出.ToString());
        // After clearing, the first slot's state is 未修建.
        Assert.Equal(家园系统.建筑状态枚举.未修建, 家园系统.家园管理器.Instance.获取所有建筑槽()[0].当前状态);
    }
}
