// Stand-in for the game's classes that the plug-in reads and patches: StatusEffect, ObjectDB,
// SEMan, Player, Localization, Hud and TextsDialog, in the global namespace as in the game. Each
// does the plain work the plug-in relies on; nothing is drawn.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public Sprite m_icon;
    public bool m_hidden;
    public string m_tooltip = "";
    /// <summary>
    /// Seconds the effect lasts; 0 for one that is not timed.
    /// </summary>
    public float m_ttl;

    public virtual string GetTooltipString()
    {
        return m_tooltip;
    }
}

public class ObjectDB : MonoBehaviour
{
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public static ObjectDB instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }
}

/// <summary>
/// A character's active effects: instances of the prefabs in ObjectDB.
/// </summary>
public class SEMan
{
    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public StatusEffect AddStatusEffect(StatusEffect prefab)
    {
        StatusEffect effect = Object.Instantiate(prefab);
        m_statusEffects.Add(effect);
        return effect;
    }

    public void RemoveStatusEffect(StatusEffect effect)
    {
        m_statusEffects.Remove(effect);
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    /// <summary>
    /// The effects the HUD shows: those that have an icon.
    /// </summary>
    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect effect in m_statusEffects)
        {
            if (effect.m_icon != null)
            {
                effects.Add(effect);
            }
        }
    }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public StatusEffect m_guardianSE;
    public float m_guardianPowerCooldown;
    private readonly SEMan m_seman = new SEMan();

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public void GetGuardianPowerHUD(out StatusEffect se, out float cooldown)
    {
        se = m_guardianSE;
        cooldown = m_guardianPowerCooldown;
    }
}

public class Localization
{
    private static Localization m_instance;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    public static Localization instance
    {
        get { return m_instance ?? (m_instance = new Localization()); }
    }

    public void AddWord(string key, string word)
    {
        m_words[key] = word;
    }

    /// <summary>
    /// Replaces each $token that has a word; the others stay as they are.
    /// </summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$(\w+)", token => m_words.TryGetValue(token.Groups[1].Value, out string word) ? word : token.Value);
    }
}

public class Hud : MonoBehaviour
{
    public RectTransform m_statusEffectTemplate;
    private readonly List<RectTransform> m_statusEffects = new List<RectTransform>();
    private readonly List<StatusEffect> m_tempStatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        m_statusEffectTemplate = CreateRow();
        m_statusEffectTemplate.gameObject.SetActive(false);
    }

    private void Update()
    {
        m_tempStatusEffects.Clear();
        if (Player.m_localPlayer != null)
        {
            Player.m_localPlayer.GetSEMan().GetHUDStatusEffects(m_tempStatusEffects);
        }
        UpdateStatusEffects(m_tempStatusEffects);
    }

    /// <summary>
    /// Lays the rows out in one line only when their number changes; each refresh sets their
    /// icon, texts and cooldown.
    /// </summary>
    private void UpdateStatusEffects(List<StatusEffect> statusEffects)
    {
        if (m_statusEffects.Count != statusEffects.Count)
        {
            foreach (RectTransform old in m_statusEffects)
            {
                Destroy(old.gameObject);
            }
            m_statusEffects.Clear();
            for (int i = 0; i < statusEffects.Count; i++)
            {
                RectTransform row = CreateRow();
                row.anchoredPosition = new Vector2(-4f - i * 40f, 0f);
                m_statusEffects.Add(row);
            }
        }
        for (int i = 0; i < statusEffects.Count; i++)
        {
            StatusEffect effect = statusEffects[i];
            RectTransform row = m_statusEffects[i];
            bool timed = effect.m_ttl > 0f;
            row.Find("Icon").GetComponent<Image>().sprite = effect.m_icon;
            row.Find("Name").GetComponent<TMP_Text>().text = Localization.instance.Localize(effect.m_name);
            row.Find("TimeText").GetComponent<TMP_Text>().text = timed ? effect.m_ttl.ToString("0") + "s" : "";
            row.Find("Cooldown").gameObject.SetActive(timed);
        }
    }

    /// <summary>
    /// A row as the template has it: the icon, the timer under it, the cooldown sweep over it and
    /// the name beside it.
    /// </summary>
    private RectTransform CreateRow()
    {
        var row = (RectTransform)new GameObject("StatusEffect", typeof(RectTransform)).transform;
        row.SetParent(transform, false);
        row.sizeDelta = new Vector2(32f, 32f);
        AddChild(row, "Icon", typeof(Image), new Vector2(32f, 32f), new Vector2(0f, 0f));
        AddChild(row, "TimeText", typeof(TMP_Text), new Vector2(32f, 18f), new Vector2(0f, -25f));
        AddChild(row, "Cooldown", typeof(Image), new Vector2(32f, 32f), new Vector2(0f, 0f));
        AddChild(row, "Name", typeof(TMP_Text), new Vector2(120f, 18f), new Vector2(0f, 25f));
        return row;
    }

    private static void AddChild(RectTransform row, string name, System.Type type, Vector2 size, Vector2 position)
    {
        var child = (RectTransform)new GameObject(name, typeof(RectTransform), type).transform;
        child.SetParent(row, false);
        child.sizeDelta = size;
        child.anchoredPosition = position;
    }
}

public class TextsDialog : MonoBehaviour
{
    public TMP_Text m_textArea;
    private readonly List<TextInfo> m_texts = new List<TextInfo>();

    public class TextInfo
    {
        public string m_topic;
        public string m_text;

        public TextInfo(string topic, string text)
        {
            m_topic = topic;
            m_text = text;
        }
    }

    private void Awake()
    {
        var area = new GameObject("TextArea", typeof(RectTransform), typeof(TMP_Text));
        area.transform.SetParent(transform, false);
        m_textArea = area.GetComponent<TMP_Text>();
        m_textArea.rectTransform.sizeDelta = new Vector2(600f, 800f);
        m_textArea.margin = new Vector4(10f, 10f, 10f, 10f);
        m_textArea.fontSize = 20f;
    }

    /// <summary>
    /// Shows the dialog with the active effects first and opens that page.
    /// </summary>
    public void Setup(Player player)
    {
        gameObject.SetActive(true);
        m_texts.Clear();
        AddActiveEffects(player);
        ShowText(m_texts[0]);
    }

    private void AddActiveEffects(Player player)
    {
        var effects = new List<StatusEffect>();
        player.GetSEMan().GetHUDStatusEffects(effects);
        var text = new StringBuilder();
        foreach (StatusEffect effect in effects)
        {
            text.Append(Localization.instance.Localize(effect.m_name)).Append('\n');
        }
        m_texts.Add(new TextInfo(Localization.instance.Localize("$inventory_activeeffects"), text.ToString()));
    }

    public void ShowText(TextInfo text)
    {
        m_textArea.text = text.m_text;
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }
}
