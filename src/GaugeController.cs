using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a resource: its short name, a bar filled by the value's place within its bounds, tinted
/// towards the warning colour as the warning level rises.
/// </summary>
public class GaugeController: MonoBehaviour
{
    public Text NameText;
    public Image BarImage;
    public Color NormalColor;
    public Color WarningColor;

    ResourceData m_Data;
    float m_Value; public float Value { get { return m_Value; } set { m_Value = value; Vector3 Scale = BarImage.transform.localScale; Scale.x = Mathf.InverseLerp(m_Data.Bounds.Minimum, m_Data.Bounds.Maximum, value); BarImage.transform.localScale = Scale; } }
    float m_WarningLevel; public float WarningLevel { get { return m_WarningLevel; } set { m_WarningLevel = Mathf.Clamp01(value); BarImage.color = Color.Lerp(NormalColor, WarningColor, m_WarningLevel); } }

    public void Initialize(ResourceData Data, float Value)
    {
        m_Data = Data;
        NameText.text = Data.ShortName;
        this.Value = Value;
        WarningLevel = Data.GetWarningLevel(Value);
    }
}
