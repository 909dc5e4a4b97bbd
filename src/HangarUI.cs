/*
 * Draws the whole hangar screen with immediate-mode OnGUI, and only while GameManager reports
 * hangar mode. OnGUI builds the styles once, draws the top bar and the tab strip, then hands off
 * to the single drawer for the current tab. The drawers keep almost no state of their own. They
 * read GarageData, SettingsData, ClanData and SocialData on every call and call their methods when
 * a button is clicked, so any change shows on the next repaint. Actions that change the shown tank
 * (select, research, buy) are followed by gm.EnterHangar(). Each settings change is saved right
 * away.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ангар: гараж (дерево танков, улучшение, премиум, обмен), выбор боя, настройки, клан и друзья.
/// Всё рисуется через OnGUI и только в режиме ангара; вкладки сверху, рисуется лишь текущая.
/// </summary>
public class HangarUI : MonoBehaviour
{
    /// <summary>
    /// The enum order must match the caption order of the tabs array in OnGUI, because a clicked
    /// index is cast straight to Tab.
    /// </summary>
    enum Tab { Garage, Battle, Settings, Clan, Friends }
    Tab tab = Tab.Garage;

    /// <summary>
    /// Built once by EnsureStyles and passed to every label and button, so no drawer may run before
    /// EnsureStyles has run in the same OnGUI call.
    /// </summary>
    GUIStyle title, lbl, small, btn;
    bool stylesReady;

    // Поля ввода вкладок «Клан» и «Друзья»
    string clanTag = "", clanName = "", friendName = "";
    /// <summary>
    /// Palette index for a clan about to be created or joined. It starts at 1, not 0, and
    /// PaletteName clamps it to the palette's length.
    /// </summary>
    int clanColor = 1;
    /// <summary>
    /// Like the text fields above, this lives only in this component: it is not saved and goes back
    /// to its initializer when the component is recreated.
    /// </summary>
    bool clanOpen;

    /// <summary>Клавиши огня, которые перебирает кнопка настроек (все читаются через GetKey).</summary>
    static readonly KeyCode[] FireKeys = { KeyCode.Space, KeyCode.F, KeyCode.E, KeyCode.Return };

    /// <summary>
    /// Background tint that Choice gives to the highlighted option.
    /// </summary>
    static readonly Color On = new Color(0.45f, 0.85f, 0.45f);

    void EnsureStyles()
    {
        // GUI.skin is only valid inside OnGUI, so styles are built lazily from there, once.
        if (stylesReady) return;
        title = new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold };
        title.normal.textColor = Color.white;
        lbl = new GUIStyle(GUI.skin.label) { fontSize = 15 };
        lbl.normal.textColor = Color.white;
        small = new GUIStyle(GUI.skin.label) { fontSize = 12 };
        small.normal.textColor = new Color(0.85f, 0.92f, 0.85f);
        btn = new GUIStyle(GUI.skin.button) { fontSize = 12 };
        stylesReady = true;
    }

    /// <summary>
    /// Unity may call OnGUI several times per frame, once per GUI event, so every drawer re-reads
    /// its data on each call rather than caching it.
    /// </summary>
    void OnGUI()
    {
        GameManager gm = GameManager.Instance;
        // Outside the hangar nothing is drawn and no styles are built.
        if (gm == null || gm.CurrentMode != GameManager.Mode.Hangar) return;
        EnsureStyles();

        DrawTop();
        // Loc.T gets the Russian, English and Chinese captions. Rebuilding the array on every call
        // makes a language change show at once.
        string[] tabs = { Loc.T("Гараж", "Garage", "车库"), Loc.T("Бой", "Battle", "战斗"),
            Loc.T("Настройки", "Settings", "设置"), Loc.T("Клан", "Clan", "战队"), Loc.T("Друзья", "Friends", "好友") };
        // Tabs are 150 px wide on a 156 px stride, so the third tab (i = 2) starts at x = 322.
        // Choice returns true only for the click, so the new tab is drawn from the next event on.
        for (int i = 0; i < tabs.Length; i++)
            if (Choice(new Rect(10 + i * 156, 46, 150, 32), tabs[i], (int)tab == i)) tab = (Tab)i;

        switch (tab)
        {
            case Tab.Garage: DrawGarage(gm); break;
            case Tab.Battle: DrawBattle(gm); break;
            case Tab.Settings: DrawSettings(); break;
            case Tab.Clan: DrawClan(); break;
            case Tab.Friends: DrawFriends(); break;
        }
    }

    // ---------- верхняя строка ----------
    void DrawTop()
    {
        Fill(new Rect(0, 0, Screen.width, 84), new Color(0.08f, 0.11f, 0.08f, 0.85f));
        // Clan tag in its colour in front of the name; Prefix is empty without a clan.
        Color prev = GUI.color;
        GUI.color = ClanData.TagColor;
        GUI.Label(new Rect(10, 8, 80, 26), ClanData.Prefix, title);
        GUI.color = prev;
        // The third argument caps the name at 16 characters. GarageData.Save runs only when the
        // text actually changed, which means on each editing keystroke.
        string n = GUI.TextField(new Rect(90, 8, 180, 26), GarageData.PlayerName, 16);
        if (n != GarageData.PlayerName) { GarageData.PlayerName = n; GarageData.Save(); }
        GUI.Label(new Rect(290, 8, 980, 26),
            Loc.T("Монеты: ", "Coins: ", "金币: ") + GarageData.Coins +
            Loc.T("   Опыт: ", "   XP: ", "   经验: ") + GarageData.Xp +
            Loc.T("   Золото: ", "   Gold: ", "   黄金: ") + GarageData.Gold +
            Loc.T("   Экипаж: ", "   Crew: ", "   乘员: ") + GarageData.CrewPercent + "%" +
            Loc.T("   Серия побед: ", "   Win streak: ", "   连胜: ") + GarageData.WinStreak, lbl);
    }

    // ---------- гараж ----------
    void DrawGarage(GameManager gm)
    {
        GUI.Label(new Rect(10, 88, 840, 26), Loc.T("Дерево танков", "Tank tree", "坦克科技树"), title);
        // Tree grid with one row per branch and four positions per row. GarageData.Index maps
        // (branch, position) to a tank index; for example, branch 1, position 2 is drawn at x =
        // 434, y = 190.
        for (int b = 0; b < GarageData.Branches; b++)
            for (int p = 0; p < 4; p++)
                TreeCell(gm, GarageData.Index(b, p), new Rect(10 + p * 212, 116 + b * 74, 206, 70));

        GUI.Label(new Rect(10, 488, 840, 26), Loc.T("Премиум-танки", "Premium tanks", "高级坦克"), title);
        // k counts only the premium cells actually drawn, so non-premium tanks in this range leave
        // no gap. Each cell steps 424 px to the right.
        int k = 0;
        // Premium tanks are searched for only from BranchTanks on, past the indices the tree
        // already shows.
        for (int i = GarageData.BranchTanks; i < GarageData.TankCount; i++)
            if (TankStats.All[i].premium) PremiumCell(gm, i, new Rect(10 + k++ * 424, 516, 418, 70));

        // Both right-hand panels are drawn on every Garage-tab call, after the tree.
        DrawSelected();
        DrawExchange();
    }

    void TreeCell(GameManager gm, int i, Rect r)
    {
        TankStats st = TankStats.All[i];
        int b = GarageData.Branch(i);
        // The caption gives sel precedence over done, and done over next. A selected tank
        // therefore reads "Selected" even though it is also researched.
        bool sel = GarageData.Selected == i, done = GarageData.IsResearched(i), next = i == GarageData.NextIndex(b);
        Fill(r, sel ? new Color(0.2f, 0.4f, 0.2f, 0.85f) : new Color(0.1f, 0.12f, 0.14f, 0.8f));
        GUI.Label(new Rect(r.x + 6, r.y + 2, r.width - 12, 20), st.display + " · " + CountryOf(st), lbl);
        string state = sel ? Loc.T("Выбран", "Selected", "已选")
            : done ? Loc.T("Исследован", "Researched", "已研发")
            : next ? Loc.T("К исследованию", "Next to research", "可研发")
            : Loc.T("Закрыт", "Locked", "未解锁");
        GUI.Label(new Rect(r.x + 6, r.y + 22, r.width - 12, 18),
            state + " · " + GarageData.UpgradeLevel(i) + "/" + GarageData.MaxUpgrade, small);
        Rect br = new Rect(r.x + 4, r.y + 42, r.width - 8, 24);
        // A researched, unselected tank offers Select. The branch's next tank offers Research. The
        // selected tank and locked tanks get no button.
        if (done && !sel) SelectButton(gm, i, br);
        else if (next)
        {
            // Research needs the branch's top tank at 5/5 and 10000 coins plus 10000 XP.
            GUI.enabled = GarageData.CanResearchNext(b) && GarageData.CanAffordResearch();
            // The caption shows only the coin price. gm.EnterHangar() runs only when ResearchNext
            // reports success.
            if (GUI.Button(br, Loc.T("Исследовать ", "Research ", "研发 ") + st.display + " — " + GarageData.ResearchCostCoins, btn)
                && GarageData.ResearchNext(b))
                gm.EnterHangar();
            GUI.enabled = true;
        }
    }

    void PremiumCell(GameManager gm, int i, Rect r)
    {
        TankStats st = TankStats.All[i];
        bool sel = GarageData.Selected == i, owned = GarageData.OwnsPremium(i);
        Fill(r, sel ? new Color(0.2f, 0.4f, 0.2f, 0.85f) : new Color(0.18f, 0.15f, 0.06f, 0.8f));
        GUI.Label(new Rect(r.x + 6, r.y + 2, r.width - 12, 20), st.display + " · " + CountryOf(st) + " · " + Loc.T("премиум", "premium", "高级"), lbl);
        string state = sel ? Loc.T("Выбран", "Selected", "已选") : owned ? Loc.T("Куплен", "Owned", "已购买")
            : Loc.T("Цена: ", "Price: ", "价格: ") + st.goldPrice + Loc.T(" золота", " gold", " 黄金");
        GUI.Label(new Rect(r.x + 6, r.y + 22, r.width - 12, 18),
            state + " · " + GarageData.UpgradeLevel(i) + "/" + GarageData.MaxUpgrade + Loc.T(" · награды ×2", " · rewards ×2", " · 奖励 ×2"), small);
        Rect br = new Rect(r.x + 4, r.y + 42, r.width - 8, 24);
        // There is no enabled check here: a click always calls BuyPremium, and the hangar is
        // rebuilt only if it returns true. An owned tank that is already selected gets no button.
        if (!owned)
        {
            if (GUI.Button(br, Loc.T("Купить ", "Buy ", "购买 ") + st.display + " — " + st.goldPrice + Loc.T(" золота", " gold", " 黄金"), btn)
                && GarageData.BuyPremium(i))
                gm.EnterHangar();
        }
        else if (!sel) SelectButton(gm, i, br);
    }

    // Выбор исследованного или купленного танка; витрина ангара перестраивается под него
    void SelectButton(GameManager gm, int i, Rect r)
    {
        TankStats st = TankStats.All[i];
        // Select updates GarageData.Selected first, so the hangar rebuilt by EnterHangar shows the
        // new tank.
        if (GUI.Button(r, Loc.T("Выбрать ", "Select ", "选择 ") + st.display + " (" + CountryOf(st) + ")", btn))
        { GarageData.Select(i); gm.EnterHangar(); }
    }

    // Выбранный танк: характеристики на его уровне улучшения и кнопка улучшения
    void DrawSelected()
    {
        // Damage and speed are computed for the current upgrade level up. Health and reload come
        // from the base stats at any level.
        int s = GarageData.Selected, up = GarageData.UpgradeLevel(s);
        TankStats st = TankStats.All[s];
        float x = 866, w = 404;
        Fill(new Rect(x - 6, 88, w + 10, 224), new Color(0.1f, 0.12f, 0.14f, 0.8f));
        GUI.Label(new Rect(x, 90, w, 26), Loc.T("Выбранный танк: ", "Selected tank: ", "当前坦克: ") + st.display, title);
        GUI.Label(new Rect(x, 116, w, 22), CountryOf(st) + Loc.T(" · улучшение ", " · upgrade ", " · 改进 ") + up + "/" + GarageData.MaxUpgrade, lbl);
        GUI.Label(new Rect(x, 140, w, 22), Loc.T("Урон: ", "Damage: ", "伤害: ") + Mathf.RoundToInt(st.DamageMin(up)) + "–" + Mathf.RoundToInt(st.DamageMax(up)), lbl);
        GUI.Label(new Rect(x, 162, w, 22), Loc.T("Скорость: ", "Speed: ", "速度: ") + Mathf.RoundToInt(st.SpeedKmh(up)) + Loc.T(" км/ч", " km/h", " 公里/时"), lbl);
        GUI.Label(new Rect(x, 184, w, 22), Loc.T("Прочность: ", "Health: ", "耐久: ") + Mathf.RoundToInt(st.maxHealth), lbl);
        GUI.Label(new Rect(x, 206, w, 22), Loc.T("Перезарядка: ", "Reload: ", "装填: ") + st.reloadTime.ToString("0.0") + Loc.T(" с", " s", " 秒"), lbl);
        Rect br = new Rect(x, 236, w, 32);
        // At max level a label takes the button's place. Otherwise a click calls BuyUpgrade with
        // no hangar rebuild afterwards, and the new level and stats appear on the next repaint.
        if (GarageData.IsMaxed(s))
            GUI.Label(br, Loc.T("Максимальный уровень улучшения", "Fully upgraded", "已满级"), lbl);
        else if (GUI.Button(br, Loc.T("Улучшить ", "Upgrade ", "改进 ") + st.display + " — " + GarageData.UpgradeCost(s), btn))
            GarageData.BuyUpgrade(s);
        // ResearchCostCoins and ResearchCostXp take no tank index, so this line is the same
        // whichever tank is selected.
        GUI.Label(new Rect(x, 276, w, 30), Loc.T("Исследование: ", "Research: ", "研发: ") + GarageData.ResearchCostCoins
            + Loc.T(" монет + ", " coins + ", " 金币 + ") + GarageData.ResearchCostXp + Loc.T(" опыта", " XP", " 经验"), small);
    }

    // Обмен валют фиксированными шагами
    void DrawExchange()
    {
        // Same column as DrawSelected, placed below its panel.
        float x = 866, w = 404;
        GUI.Label(new Rect(x, 322, w, 26), Loc.T("Обмен", "Exchange", "兑换"), title);
        // Captions are fixed text. The code passes only the source amount; the conversion and any
        // balance check happen inside GarageData.
        if (GUI.Button(new Rect(x, 350, w, 30), Loc.T("1000 монет → 4000 опыта", "1000 coins → 4000 XP", "1000 金币 → 4000 经验"), btn))
            GarageData.ExchangeCoinsToXp(1000);
        if (GUI.Button(new Rect(x, 386, w, 30), Loc.T("4000 опыта → 1000 монет", "4000 XP → 1000 coins", "4000 经验 → 1000 金币"), btn))
            GarageData.ExchangeXpToCoins(4000);
        if (GUI.Button(new Rect(x, 422, w, 30), Loc.T("1 золото → 1000 монет", "1 gold → 1000 coins", "1 黄金 → 1000 金币"), btn))
            GarageData.GoldToCoins(1);
        if (GUI.Button(new Rect(x, 458, w, 30), Loc.T("1 золото → 1000 опыта", "1 gold → 1000 XP", "1 黄金 → 1000 经验"), btn))
            GarageData.GoldToXp(1);
    }

    // ---------- бой ----------
    void DrawBattle(GameManager gm)
    {
        // Eight modes in a four-column grid, column i % 4 and row i / 4. For example, i = 5
        // (Destroy) sits at x = 330, y = 202.
        string[] names =
        {
            Loc.T("Выживание", "Survival", "生存"), Loc.T("Командный бой", "Team battle", "团队战"),
            Loc.T("Прятки", "Hide and seek", "捉迷藏"), Loc.T("Босс", "Boss", "首领"),
            Loc.T("Охота", "Hunt", "狩猎"), Loc.T("Уничтожение", "Destroy", "歼灭"),
            Loc.T("Захват флага", "Capture the flag", "夺旗"), Loc.T("Конвой", "Convoy", "护送"),
        };
        int s = GarageData.Selected;
        GUI.Label(new Rect(20, 92, 1000, 26), Loc.T("В бой на: ", "Battle tank: ", "出战坦克: ") + TankStats.All[s].display
            + " · " + GarageData.UpgradeLevel(s) + "/" + GarageData.MaxUpgrade, title);
        // Button order follows GameManager.GameMode, so the index is the mode.
        for (int i = 0; i < names.Length; i++)
            if (GUI.Button(new Rect(20 + (i % 4) * 310, 130 + (i / 4) * 72, 300, 60), names[i], btn))
                gm.RequestBattle((GameManager.GameMode)i);

        GUI.Label(new Rect(20, 290, 300, 26), Loc.T("Роль в охоте: ", "Hunt role: ", "狩猎角色: ")
            + (gm.HuntAsRabbit ? Loc.T("Заяц", "Rabbit", "兔子") : Loc.T("Охотник", "Hunter", "猎人")), lbl);
        // The two Choice buttons work as a radio pair: the highlight follows HuntAsRabbit, and
        // clicking either one sets it.
        if (Choice(new Rect(330, 288, 150, 30), Loc.T("Охотник", "Hunter", "猎人"), !gm.HuntAsRabbit)) gm.HuntAsRabbit = false;
        if (Choice(new Rect(486, 288, 150, 30), Loc.T("Заяц", "Rabbit", "兔子"), gm.HuntAsRabbit)) gm.HuntAsRabbit = true;

        // Network only asks NetGame for a client session. The mode buttons above go through
        // gm.RequestBattle instead.
        if (GUI.Button(new Rect(20, 340, 300, 50), Loc.T("Сеть", "Network", "联网"), btn))
            NetGame.RequestClient();
    }

    // ---------- настройки ----------
    void DrawSettings()
    {
        GUI.Label(new Rect(20, 100, 210, 26), Loc.T("Язык", "Language", "语言"), lbl);
        // Index i is cast to Lang, so this RU, EN, ZH order must match the Lang enum.
        string[] langs = { "RU", "EN", "ZH" };
        for (int i = 0; i < langs.Length; i++)
            if (Choice(new Rect(240 + i * 90, 98, 84, 30), langs[i], (int)SettingsData.Language == i))
            { SettingsData.Language = (Lang)i; SettingsData.Save(); }

        GUI.Label(new Rect(20, 144, 400, 26), Loc.T("Чувствительность прицеливания: ", "Aim sensitivity: ", "瞄准灵敏度: ") + SettingsData.SensAim.ToString("0.0"), lbl);
        // The slider runs from 0.5 to 6. Save is called only when the value moves, not on every
        // OnGUI call.
        float v = GUI.HorizontalSlider(new Rect(440, 150, 320, 20), SettingsData.SensAim, 0.5f, 6f);
        if (v != SettingsData.SensAim) { SettingsData.SensAim = v; SettingsData.Save(); }
        GUI.Label(new Rect(20, 184, 400, 26), Loc.T("Чувствительность прицела: ", "Scope sensitivity: ", "瞄准镜灵敏度: ") + SettingsData.SensScope.ToString("0.0"), lbl);
        v = GUI.HorizontalSlider(new Rect(440, 190, 320, 20), SettingsData.SensScope, 0.5f, 6f);
        if (v != SettingsData.SensScope) { SettingsData.SensScope = v; SettingsData.Save(); }

        if (GUI.Button(new Rect(20, 226, 300, 30), Loc.T("Клавиша огня: ", "Fire key: ", "开火键: ") + SettingsData.FireKey, btn))
        {
            // The next key in the cycle; a key outside the list starts it over at Space.
            int k = System.Array.IndexOf(FireKeys, SettingsData.FireKey);
            // From F (index 1) the next key is E; from Return (index 3), (3 + 1) % 4 = 0 wraps
            // back to Space.
            SettingsData.FireKey = FireKeys[(k + 1) % FireKeys.Length];
            SettingsData.Save();
        }

        string[] styles = SettingsData.StyleNames();
        string col = PaletteName(SettingsData.CrosshairColor);
        // The style index is clamped only for this label, so a stored value outside the list still
        // shows a name. In that case none of the style buttons below is highlighted.
        GUI.Label(new Rect(20, 270, 1000, 26), Loc.T("Прицел: ", "Crosshair: ", "准星: ")
            + styles[Mathf.Clamp(SettingsData.CrosshairStyle, 0, styles.Length - 1)] + " · " + col, lbl);
        for (int i = 0; i < styles.Length; i++)
            if (Choice(new Rect(20 + i * 176, 300, 170, 30), styles[i], SettingsData.CrosshairStyle == i))
            { SettingsData.CrosshairStyle = i; SettingsData.Save(); }
        // SettingsData.CrosshairColor stores the palette index, not the colour itself.
        for (int i = 0; i < SettingsData.Palette.Length; i++)
            if (PaletteButton(new Rect(20 + i * 126, 340, 120, 30), i, SettingsData.CrosshairColor == i))
            { SettingsData.CrosshairColor = i; SettingsData.Save(); }

        // As with the sliders, Save runs only when the toggle actually flips.
        bool t = GUI.Toggle(new Rect(20, 390, 400, 26), SettingsData.TouchUI, Loc.T("Сенсорное управление", "Touch controls", "触屏操作"));
        if (t != SettingsData.TouchUI) { SettingsData.TouchUI = t; SettingsData.Save(); }
    }

    // ---------- клан ----------
    void DrawClan()
    {
        // With a clan, only its summary and Leave are shown. The return skips the create/join
        // form, whose fields keep their text for later.
        if (ClanData.HasClan)
        {
            Color prev = GUI.color;
            GUI.color = ClanData.TagColor;
            GUI.Label(new Rect(20, 100, 800, 30), ClanData.Prefix + ClanData.Name, title);
            GUI.color = prev;
            GUI.Label(new Rect(20, 136, 800, 26), Loc.T("Открытое вступление: ", "Open join: ", "公开加入: ")
                + (ClanData.OpenJoin ? Loc.T("да", "yes", "是") : Loc.T("нет", "no", "否")), lbl);
            if (GUI.Button(new Rect(20, 176, 240, 34), Loc.T("Покинуть клан", "Leave clan", "退出战队"), btn))
                ClanData.Leave();
            return;
        }

        GUI.Label(new Rect(20, 92, 1000, 26), Loc.T("Создайте клан или вступите в клан по тегу и названию",
            "Create a clan or join one by tag and name", "创建战队或按标签和名称加入"), title);
        GUI.Label(new Rect(20, 132, 100, 26), Loc.T("Тег:", "Tag:", "标签:"), lbl);
        // The tag is capped at 5 characters and the name at 24. Random tag overwrites whatever was
        // typed.
        clanTag = GUI.TextField(new Rect(130, 132, 100, 26), clanTag, 5);
        if (GUI.Button(new Rect(240, 130, 180, 30), Loc.T("Случайный тег", "Random tag", "随机标签"), btn))
            clanTag = ClanData.RandomTag();
        GUI.Label(new Rect(20, 172, 100, 26), Loc.T("Название:", "Name:", "名称:"), lbl);
        clanName = GUI.TextField(new Rect(130, 172, 290, 26), clanName, 24);

        GUI.Label(new Rect(20, 212, 800, 26), Loc.T("Цвет тега: ", "Tag colour: ", "标签颜色: ") + PaletteName(clanColor), lbl);
        // Same palette as the crosshair colours. The choice stays in clanColor until Create or
        // Join uses it.
        for (int i = 0; i < SettingsData.Palette.Length; i++)
            if (PaletteButton(new Rect(20 + i * 126, 242, 120, 30), i, clanColor == i)) clanColor = i;
        clanOpen = GUI.Toggle(new Rect(20, 284, 400, 26), clanOpen, Loc.T("Открытое вступление", "Open join", "公开加入"));

        // Create refuses (and charges nothing) with a blank field or too few coins.
        if (GUI.Button(new Rect(20, 324, 300, 34), Loc.T("Создать клан — ", "Create clan — ", "创建战队 — ") + ClanData.CreateCost + Loc.T(" монет", " coins", " 金币"), btn))
            ClanData.Create(clanTag, clanName, clanColor, clanOpen);
        // Join passes tag, name and colour, but not clanOpen.
        if (GUI.Button(new Rect(330, 324, 300, 34), Loc.T("Вступить в клан", "Join clan", "加入战队"), btn))
            ClanData.Join(clanTag, clanName, clanColor);
    }

    // ---------- друзья ----------
    void DrawFriends()
    {
        GUI.Label(new Rect(20, 96, 110, 26), Loc.T("Имя игрока:", "Player name:", "玩家名:"), lbl);
        // All three buttons act on this same text, and the field keeps its text after any of them.
        friendName = GUI.TextField(new Rect(130, 96, 220, 26), friendName, 24);
        if (GUI.Button(new Rect(360, 94, 190, 30), Loc.T("Добавить в друзья", "Add friend", "添加好友"), btn))
            SocialData.AddFriend(friendName);
        if (GUI.Button(new Rect(556, 94, 220, 30), Loc.T("Отправить приглашение", "Send invite", "发送邀请"), btn))
            SocialData.SendInvite(friendName);
        if (GUI.Button(new Rect(782, 94, 180, 30), Loc.T("Заблокировать", "Block", "屏蔽"), btn))
            SocialData.Block(friendName);

        // Friends and Invites have two buttons per row; the other three columns have one.
        // Positions and widths are fixed, and the last column ends at x = 1270.
        Column(10, 330, Loc.T("Друзья", "Friends", "好友") + " (" + SocialData.Friends.Count + ")", SocialData.Friends,
            Loc.T("Удалить", "Remove", "删除"), SocialData.RemoveFriend, Loc.T("Во взвод", "To platoon", "邀请入排"), SocialData.InviteToPlatoon);
        Column(350, 330, Loc.T("Приглашения", "Invites", "邀请") + " (" + SocialData.Invites.Count + ")", SocialData.Invites,
            Loc.T("Принять", "Accept", "接受"), SocialData.AcceptInvite, Loc.T("Отклонить", "Decline", "拒绝"), SocialData.DeclineInvite);
        Column(690, 190, Loc.T("Отправленные", "Sent", "已发送") + " (" + SocialData.Sent.Count + ")", SocialData.Sent,
            Loc.T("Отменить", "Cancel", "取消"), SocialData.CancelSent);
        Column(890, 190, Loc.T("Чёрный список", "Blocked", "黑名单") + " (" + SocialData.Blocked.Count + ")", SocialData.Blocked,
            Loc.T("Разблокировать", "Unblock", "解除屏蔽"), SocialData.Unblock);
        Column(1090, 180, Loc.T("Взвод", "Platoon", "排") + " (" + SocialData.Platoon.Count + "/" + SocialData.PlatoonMax + ")", SocialData.Platoon,
            Loc.T("Исключить", "Kick", "踢出"), SocialData.KickFromPlatoon);
    }

    /// <summary>
    /// A list column: one or two buttons per name, captioned with the name. The list changes when
    /// a button acts, so the loop stops there.
    /// </summary>
    void Column(float x, float w, string head, List<string> names, string capA, System.Action<string> actA,
        string capB = null, System.Action<string> actB = null)
    {
        GUI.Label(new Rect(x, 140, w, 24), head, title);
        // With two buttons, each takes half the width minus a 4 px gap: w = 330 gives bw = 163,
        // with the second button at x + 167.
        float bw = capB == null ? w : (w - 4f) / 2f;
        for (int i = 0; i < names.Count; i++)
        {
            string n = names[i];
            // Rows are 32 px apart starting at y = 168, under the 24 px heading at y = 140.
            float y = 168 + i * 32;
            if (GUI.Button(new Rect(x, y, bw, 28), capA + " " + n, btn)) { actA(n); break; }
            if (capB != null && GUI.Button(new Rect(x + bw + 4, y, bw, 28), capB + " " + n, btn)) { actB(n); break; }
        }
    }

    // ---------- helpers ----------
    static string CountryOf(TankStats st)
    {
        // The Russian text comes from TankStats.CountryName. English and Chinese are picked by a
        // Germany test alone, so any other country reads Russia in those languages.
        bool de = st.country == Country.Germany;
        return Loc.T(TankStats.CountryName(st.country), de ? "Germany" : "Russia", de ? "德国" : "俄罗斯");
    }

    static string PaletteName(int i)
    {
        // Clamping maps any stored index to a palette entry. Item1 to Item3 are the names passed
        // to Loc.T, and Item4 is the colour PaletteButton uses.
        var p = SettingsData.Palette[Mathf.Clamp(i, 0, SettingsData.Palette.Length - 1)];
        return Loc.T(p.Item1, p.Item2, p.Item3);
    }

    // Цветная кнопка палитры, подпись — название цвета на текущем языке
    bool PaletteButton(Rect r, int i, bool on)
    {
        Color prev = GUI.contentColor;
        // contentColor tints the caption text. It is restored afterwards so later controls are not
        // tinted.
        GUI.contentColor = SettingsData.Palette[i].Item4;
        bool hit = Choice(r, PaletteName(i), on);
        GUI.contentColor = prev;
        return hit;
    }

    // Кнопка выбора: текущий вариант подсвечен
    bool Choice(Rect r, string text, bool on)
    {
        Color prev = GUI.backgroundColor;
        // Only backgroundColor changes, and it is restored, so the highlight never carries over to
        // the next control.
        if (on) GUI.backgroundColor = On;
        bool hit = GUI.Button(r, text, btn);
        GUI.backgroundColor = prev;
        return hit;
    }

    static void Fill(Rect r, Color c)
    {
        Color prev = GUI.color; GUI.color = c;
        // The white texture takes its colour and alpha from GUI.color, which gives a flat,
        // translucent panel.
        GUI.DrawTexture(r, Texture2D.whiteTexture);
        GUI.color = prev;
    }
}
