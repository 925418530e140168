using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public class 单独升级提示: MonoBehaviour
{
    public TextMeshProUGUI 冒险等级;
    public TextMeshProUGUI 等级上限;
    public TextMeshProUGUI 普通;
    public TextMeshProUGUI 优质;
    public TextMeshProUGUI 稀有;
    public TextMeshProUGUI 超凡;
    public TextMeshProUGUI 史诗;
    public TextMeshProUGUI 传说;
    public TextMeshProUGUI 神器;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
