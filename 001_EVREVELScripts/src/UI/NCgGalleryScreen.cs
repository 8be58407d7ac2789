/*
 * Builds a full-screen gallery overlay on the map screen that shows forty CG thumbnails and opens
 * a chosen one in a full-size preview. A static instance reference lets Open, Close and IsOpen
 * keep at most one gallery alive through this class. Once added to the tree, _Ready sizes the
 * control to the viewport and builds three layers in order: the grid panel, a shared hover
 * tooltip, and a hidden preview panel drawn above both. Each grid cell gets its unlock state from
 * the Mlyw relic of the local player and its image path from CgGalleryConfig. Hovering a cell
 * feeds the shared tooltip, and clicking a previewable cell fills and shows the preview panel.
 */
using Godot;
using MegaCrit.Sts2.Core.Context;
using MegaCrit.Sts2.Core.Localization;
using MegaCrit.Sts2.Core.Nodes.Screens.Map;
using MegaCrit.Sts2.Core.Runs;
using EVREVEL.Scripts.Relics;

namespace EVREVEL.Scripts.UI;

public partial class NCgGalleryScreen : Control
{
    /// <summary>
    /// Whether the description side panel is shown in the preview. The toggle button flips it, and
    /// ShowPreview resets it to true so each new image opens with its text visible.
    /// </summary>
    private bool _descVisible = true;
    /// <summary>
    /// Static, so Open, Close and IsOpen all act on the one gallery made by the last Open call.
    /// </summary>
    private static NCgGalleryScreen? _instance;
    /// <summary>
    /// Grid sizes below use Rows, ItemWidth and ItemHeight; cells are laid out by GridContainer
    /// column counts set in SetupUI.
    /// </summary>
    private const int Cols = 8;
    private const int Rows = 5;
    private const int ItemWidth = 168;
    private const int ItemHeight = 106;
    private Godot.Label? _customTooltip;
    /// <summary>
    /// The cell whose hit button the mouse last entered, used so a late exit event from one cell
    /// cannot hide the tooltip that another cell has just shown.
    /// </summary>
    private Control? _currentHoveredItem;
    private Panel? _previewPanel;
    private TextureRect? _previewImage;
    private Button? _previewCloseBtn;
    private Button? _toggleDescBtn;
    private Panel? _descPanel;
    private Label? _descLabel;
    /// <summary>
    /// Set when a preview opens and cleared when it closes.
    /// </summary>
    private string? _currentCgPath;

    public static bool IsOpen
    {
        get
        {
            try
            {
                // Needs both a live reference and tree membership, so a screen that was never
                // attached or has been removed counts as closed.
                return _instance != null && _instance.IsInsideTree();
            }
            catch
            {
                // Any exception thrown by the check clears the stale static reference, so later
                // calls report closed without touching it again.
                _instance = null;
                return false;
            }
        }
    }

    public static void Open()
    {
        // Closing first keeps at most one gallery alive; the old one is queued for freeing before
        // the new one is made.
        if (IsOpen) Close();
        var screen = new NCgGalleryScreen();
        _instance = screen;
        // If NMapScreen.Instance is null the new screen is never attached, so _Ready does not run
        // and IsOpen stays false even though _instance is set.
        NMapScreen.Instance?.AddChild(screen, false, Node.InternalMode.Disabled);
    }

    public static void Close()
    {
        if (_instance != null && _instance.IsInsideTree())
        {
            // QueueFree removes the node at the end of the frame, not at once.
            _instance.QueueFree();
        }

        // Cleared even when the node was not in the tree, so the next Open starts clean.
        _instance = null;
    }

    public override void _Ready()
    {
        base._Ready();
        // Size must be set before the setup calls, since SetupUI and SetupPreviewPanel read it for
        // the overlay and preview panel size.
        Size = GetViewportRect().Size;
        SetupUI();
        SetupCustomTooltip();
        // The preview panel is added last and with the highest ZIndex, so when shown it covers the
        // grid and the tooltip.
        SetupPreviewPanel();
    }

    private void SetupPreviewPanel()
    {
        _previewPanel = new Panel();
        _previewPanel.Visible = false;
        _previewPanel.ZIndex = 200;
        _previewPanel.Size = Size;
        _previewPanel.Position = new Vector2(0, 0);
        // Stop makes the dark backdrop swallow clicks, so grid cells underneath cannot be clicked
        // while a preview is open.
        _previewPanel.MouseFilter = Control.MouseFilterEnum.Stop;

        var previewStyle = new StyleBoxFlat();
        previewStyle.BgColor = new Color(0f, 0f, 0f, 0.92f);
        _previewPanel.AddThemeStyleboxOverride("panel", previewStyle);
        AddChild(_previewPanel);

        _previewImage = new TextureRect();
        var viewportSize = GetViewportRect().Size;
        // The image rect covers the whole viewport; KeepAspectCentered then fits the texture
        // inside it without distortion, leaving bars where aspect ratios differ.
        var imageSize = new Vector2(viewportSize.X * 1.0f, viewportSize.Y * 1.0f);
        _previewImage.Size = imageSize;
        _previewImage.Position = Vector2.Zero;
        _previewImage.StretchMode = TextureRect.StretchModeEnum.KeepAspectCentered;
        _previewImage.ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize;
        _previewImage.MouseFilter = Control.MouseFilterEnum.Ignore;
        _previewPanel.AddChild(_previewImage);

        _descPanel = new Panel();
        _descPanel.Visible = true;
        _descPanel.ZIndex = 201;
        // The description panel takes the right third of the screen at full height; on a 1920x1080
        // viewport it is 640 wide at x 1280, and the label inside is 580x960 at (30, 60).
        var descSize = new Vector2(viewportSize.X / 3.0f, viewportSize.Y);
        _descPanel.Size = descSize;
        _descPanel.Position = new Vector2(viewportSize.X - descSize.X, 0);
        var descStyle = new StyleBoxFlat();
        descStyle.BgColor = new Color(0f, 0f, 0f, 0.7f);
        _descPanel.AddThemeStyleboxOverride("panel", descStyle);
        _previewPanel.AddChild(_descPanel);

        _descLabel = new Label();
        _descLabel.Size = new Vector2(descSize.X - 60, descSize.Y - 120);
        _descLabel.Position = new Vector2(30, 60);
        _descLabel.AddThemeFontSizeOverride("font_size", 24);
        _descLabel.AddThemeColorOverride("font_color", new Color(1f, 1f, 1f, 1f));
        _descLabel.AddThemeConstantOverride("outline_size", 2);
        _descLabel.AddThemeColorOverride("font_outline_modulate", new Color(0f, 0f, 0f, 0.9f));
        _descLabel.AutowrapMode = TextServer.AutowrapMode.Word;
        _descLabel.HorizontalAlignment = Godot.HorizontalAlignment.Left;
        _descLabel.VerticalAlignment = Godot.VerticalAlignment.Top;
        _descPanel.AddChild(_descLabel);

        int btnWidth = 160;
        int btnHeight = 50;
        int btnGap = 20;
        int totalBtnWidth = btnWidth * 2 + btnGap;
        // The two buttons are centred as one 340-wide block; on a 1920x1080 viewport it starts at
        // x 790, the close button sits at 790, the toggle at 970, both at y 1000.
        int btnStartX = (int)((viewportSize.X - totalBtnWidth) / 2);
        int btnY = (int)(viewportSize.Y - 80);

        _previewCloseBtn = new Button();
        _previewCloseBtn.Text = new LocString("gameplay_ui", "cg_gallery.close_preview").GetFormattedText();
        _previewCloseBtn.Size = new Vector2(btnWidth, btnHeight);
        _previewCloseBtn.Position = new Vector2(btnStartX, btnY);
        _previewCloseBtn.AddThemeFontSizeOverride("font_size", 22);
        _previewCloseBtn.Pressed += OnClosePreviewPressed;
        _previewPanel.AddChild(_previewCloseBtn);

        _toggleDescBtn = new Button();
        _toggleDescBtn.Text = new LocString("gameplay_ui", "cg_gallery.toggle_desc").GetFormattedText();
        _toggleDescBtn.Size = new Vector2(btnWidth, btnHeight);
        _toggleDescBtn.Position = new Vector2(btnStartX + btnWidth + btnGap, btnY);
        _toggleDescBtn.AddThemeFontSizeOverride("font_size", 18);
        _toggleDescBtn.Pressed += OnToggleDescPressed;
        _previewPanel.AddChild(_toggleDescBtn);
    }

    private void OnToggleDescPressed()
    {
        // Only the visible state changes; the label text stays as ShowPreview set it.
        _descVisible = !_descVisible;
        if (_descPanel != null)
        {
            _descPanel.Visible = _descVisible;
        }
    }

    private void ShowPreview(string imagePath, int index)
    {
        // Does nothing until SetupPreviewPanel has run.
        if (_previewPanel == null || _previewImage == null) return;

        var texture = ResourceLoader.Load<Texture2D>(imagePath);
        // If the texture fails to load the method returns without change, so the preview stays
        // hidden and no description is set.
        if (texture != null)
        {
            _currentCgPath = imagePath;
            _previewImage.Texture = texture;
            _previewPanel.Visible = true;
            _descVisible = true;
            
            if (_descLabel != null)
            {
                // Preview descriptions use a key with a "dt" suffix, separate from the
                // "cg_gallery.desc_{index}" key used for the grid tooltip; for index 3 the key is
                // "cg_gallery.desc_3dt".
                var descKey = $"cg_gallery.desc_{index}dt";
                var locString = new LocString("gameplay_ui", descKey);
                // A missing key falls back to the shared no-description text instead of showing
                // the raw key.
                _descLabel.Text = locString.Exists() ? locString.GetFormattedText() : new LocString("gameplay_ui", "cg_gallery.no_description").GetFormattedText();
            }
            
            if (_descPanel != null)
            {
                _descPanel.Visible = true;
            }
        }
    }

    private void HidePreview()
    {
        if (_previewPanel != null)
        {
            // The last texture stays on the image rect; only visibility and the stored path are
            // reset.
            _previewPanel.Visible = false;
        }
        _currentCgPath = null;
    }

    private void OnClosePreviewPressed()
    {
        HidePreview();
    }

    private void SetupCustomTooltip()
    {
        _customTooltip = new Godot.Label();
        _customTooltip.Visible = false;
        _customTooltip.ZIndex = 100;
        _customTooltip.AddThemeFontSizeOverride("font_size", 20);
        _customTooltip.AddThemeColorOverride("font_color", new Godot.Color(1f, 1f, 1f, 1f));
        _customTooltip.AddThemeConstantOverride("outline_size", 2);
        _customTooltip.AddThemeColorOverride("font_outline_modulate", new Godot.Color(0f, 0f, 0f, 0.8f));
        // Wrapping is off, so the text is measured as single lines in ShowCustomTooltip.
        _customTooltip.AutowrapMode = TextServer.AutowrapMode.Off;
        _customTooltip.Size = new Vector2(0, 0);

        var panel = new StyleBoxFlat();
        panel.BgColor = new Godot.Color(0.1f, 0.08f, 0.15f, 0.92f);
        panel.CornerRadiusBottomLeft = 8;
        panel.CornerRadiusBottomRight = 8;
        panel.CornerRadiusTopLeft = 8;
        panel.CornerRadiusTopRight = 8;
        panel.BorderColor = new Godot.Color(0.6f, 0.4f, 0.7f, 0.5f);
        panel.BorderWidthBottom = 1;
        panel.BorderWidthLeft = 1;
        panel.BorderWidthRight = 1;
        panel.BorderWidthTop = 1;
        // The rounded, bordered stylebox is applied as the label's normal style so the tooltip
        // text sits on its own background.
        _customTooltip.AddThemeStyleboxOverride("normal", panel);
        _customTooltip.AddThemeConstantOverride("margin_left", 12);
        _customTooltip.AddThemeConstantOverride("margin_right", 12);
        _customTooltip.AddThemeConstantOverride("margin_top", 8);
        _customTooltip.AddThemeConstantOverride("margin_bottom", 8);
        AddChild(_customTooltip);
    }

    private void ShowCustomTooltip(string text, Vector2 position)
    {
        if (_customTooltip == null) return;
        
        _customTooltip.Text = text;
        _customTooltip.Visible = true;
        
        // Widening first lets GetMinimumSize report the size the text needs before the final size
        // is chosen.
        _customTooltip.Size = new Vector2(800, 0);
        var minSize = _customTooltip.GetMinimumSize();
        // The added 24 and 16 equal the left plus right (12 + 12) and top plus bottom (8 + 8)
        // margin constants set in SetupCustomTooltip; width is capped at 600.
        var width = Mathf.Min(minSize.X + 24, 600);
        var height = minSize.Y + 16;
        _customTooltip.Size = new Vector2(width, height);
        
        // Placed 15 px below and right of the cursor by default.
        _customTooltip.Position = position + new Vector2(15, 15);
        
        var viewportSize = GetViewportRect().Size;
        if (_customTooltip.Position.X + _customTooltip.Size.X > viewportSize.X)
        {
            // Flips to the left of the cursor when it would pass the right edge; with the mouse at
            // x 1800, a 300-wide tooltip and a 1920 viewport, 1815 + 300 > 1920, so x becomes 1800
            // - 300 - 15 = 1485.
            _customTooltip.Position = new Vector2(position.X - _customTooltip.Size.X - 15, position.Y + 15);
        }
        if (_customTooltip.Position.Y + _customTooltip.Size.Y > viewportSize.Y)
        {
            // Likewise flips above the cursor when it would pass the bottom edge, keeping
            // whichever X was chosen above.
            _customTooltip.Position = new Vector2(_customTooltip.Position.X, position.Y - _customTooltip.Size.Y - 15);
        }
    }

    private void HideCustomTooltip()
    {
        if (_customTooltip != null)
        {
            _customTooltip.Visible = false;
        }
    }

    private void SetupUI()
    {
        var overlay = new ColorRect();
        overlay.Color = new Godot.Color(0f, 0f, 0f, 0.85f);
        overlay.Size = Size;
        // Ignore lets mouse events pass through the dim backdrop.
        overlay.MouseFilter = Control.MouseFilterEnum.Ignore;
        AddChild(overlay);

        var panel = new Panel();
        int padding = 17;
        int leftGap = 34;

        int leftCols = 6;
        // Six cells of 168 plus 17 spacing, less the trailing gap, give 6 * 185 - 17 = 1093 for
        // the left grid; five rows give 5 * 123 - 17 = 598 for the grid height.
        int leftPanelWidth = leftCols * (ItemWidth + padding) - padding;
        int rightPanelHeight = Rows * (ItemHeight + padding) - padding;

        // The portrait area takes a 9:16 shape at grid height: 598 * 9 / 16 = 336.375, cut to 336.
        int portraitWidth = (int)(rightPanelHeight * 9.0f / 16.0f);
        int portraitHeight = rightPanelHeight;

        // Adds margins, the left grid, two splitter slots, the two-column grid (2 * 185 - 17 =
        // 353) and the portrait: 34 + 1093 + 17 + 2 + 17 + 353 + 17 + 2 + 17 + 336 + 34 = 1922.
        int totalPanelWidth = leftGap + leftPanelWidth + padding + 2
                            + padding + (2 * (ItemWidth + padding) - padding)
                            + padding + 2 + padding
                            + portraitWidth + leftGap;

        // 598 + 2 * 34 + 120 = 786, leaving room for the titles above the grids and the close
        // button below.
        int panelHeight = rightPanelHeight + leftGap * 2 + 120;
        var panelSize = new Vector2(totalPanelWidth, panelHeight);
        panel.CustomMinimumSize = panelSize;
        panel.Size = panelSize;
        var viewportSize = Size;
        // Centres the panel in the screen-sized control.
        panel.Position = new Vector2((viewportSize.X - panelSize.X) / 2f, (viewportSize.Y - panelSize.Y) / 2f);

        var panelStyleBox = new StyleBoxFlat
        {
            BgColor = new Godot.Color(0.12f, 0.1f, 0.18f, 0.95f),
            CornerRadiusBottomLeft = 24,
            CornerRadiusBottomRight = 24,
            CornerRadiusTopLeft = 24,
            CornerRadiusTopRight = 24,
        };
        panel.AddThemeStyleboxOverride("panel", panelStyleBox);
        AddChild(panel);

        int leftPanelX = leftGap;
        int titleY = 70;

        int column2CenterX = leftPanelX + 2 * (ItemWidth + padding) + 84;
        int column3CenterX = leftPanelX + 3 * (ItemWidth + padding) + 84;
        // The title centre lies between two points in the left grid: (34 + 2 * 185 + 84 = 488) and
        // (34 + 3 * 185 + 84 = 673) average to 580 in integer math.
        int labelCenterX = (column2CenterX + column3CenterX) / 2;

        var battleTitleLabel = new Label();
        battleTitleLabel.Text = new LocString("gameplay_ui", "cg_gallery.battle_cg").GetFormattedText();
        battleTitleLabel.HorizontalAlignment = HorizontalAlignment.Center;
        battleTitleLabel.AddThemeFontSizeOverride("font_size", 34);
        battleTitleLabel.AddThemeColorOverride("font_color", new Godot.Color(1f, 0.85f, 0.5f, 1f));
        battleTitleLabel.Size = new Vector2((336 + padding), 50);
        // The 353-wide title is shifted left by half its width, so it starts at 580 - 176.5 =
        // 403.5.
        battleTitleLabel.Position = new Vector2(labelCenterX - battleTitleLabel.Size.X / 2f, 14);
        panel.AddChild(battleTitleLabel);

        // 34 + 6 * 185 = 1144, the same x as the first splitter, so the event title starts at the
        // splitter line.
        int rightLabelX = leftPanelX + 6 * (ItemWidth + padding);
        var eventTitleLabel = new Label();
        eventTitleLabel.Text = new LocString("gameplay_ui", "cg_gallery.event_cg").GetFormattedText();
        eventTitleLabel.HorizontalAlignment = HorizontalAlignment.Center;
        eventTitleLabel.AddThemeFontSizeOverride("font_size", 34);
        eventTitleLabel.AddThemeColorOverride("font_color", new Godot.Color(0.7f, 0.8f, 1f, 1f));
        eventTitleLabel.Size = new Vector2((336 + padding), 50);
        eventTitleLabel.Position = new Vector2(rightLabelX, 14);
        panel.AddChild(eventTitleLabel);

        // Any link in the chain can be null; then the relic is null and every cell below is shown
        // as locked.
        var gameState = RunManager.Instance?.DebugOnlyGetState();
        var player = gameState == null ? null : LocalContext.GetMe(gameState);
        Mlyw? drFazbearRelic = player?.GetRelic<Mlyw>();

        var leftDisplayGrid = new GridContainer();
        leftDisplayGrid.Columns = 6;
        var leftDisplaySize = new Vector2(leftPanelWidth, rightPanelHeight);
        leftDisplayGrid.Size = leftDisplaySize;
        leftDisplayGrid.Position = new Vector2(leftPanelX, titleY);
        leftDisplayGrid.AddThemeConstantOverride("h_separation", padding);
        leftDisplayGrid.AddThemeConstantOverride("v_separation", padding);
        panel.AddChild(leftDisplayGrid);

        // The left grid holds CG indices 0 to 29, six per row across five rows.
        for (int i = 0; i < 30; i++)
        {
            // Without the relic the null-coalescing fallback marks the cell locked.
            bool isUnlocked = drFazbearRelic?.IsCgUnlocked(i) ?? false;
            var item = CreateGridItem(i, isUnlocked);
            leftDisplayGrid.AddChild(item);
        }

        // 34 + 1093 + 17 = 1144.
        int splitterX = leftPanelX + leftPanelWidth + padding;
        var splitter = new ColorRect();
        splitter.Color = new Godot.Color(0.6f, 0.4f, 0.7f, 0.6f);
        splitter.Size = new Vector2(4, rightPanelHeight);
        splitter.Position = new Vector2(splitterX, titleY);
        panel.AddChild(splitter);

        var rightDisplayGrid = new GridContainer();
        rightDisplayGrid.Columns = 2;
        int rightDisplayWidth = 2 * (ItemWidth + padding) - padding;
        var rightDisplaySize = new Vector2(rightDisplayWidth, rightPanelHeight);
        rightDisplayGrid.Size = rightDisplaySize;
        rightDisplayGrid.Position = new Vector2(splitterX + padding, titleY);
        rightDisplayGrid.AddThemeConstantOverride("h_separation", padding);
        rightDisplayGrid.AddThemeConstantOverride("v_separation", padding);
        panel.AddChild(rightDisplayGrid);

        // The right grid continues the numbering with indices 30 to 39, two per row.
        for (int i = 0; i < 10; i++)
        {
            int index = 30 + i;
            bool isUnlocked = drFazbearRelic?.IsCgUnlocked(index) ?? false;
            var item = CreateGridItem(index, isUnlocked);
            rightDisplayGrid.AddChild(item);
        }

        // 1144 + 17 + 353 + 17 = 1531, so the portrait area begins at 1548 and is 336 wide.
        int splitterX2 = splitterX + padding + rightDisplayWidth + padding;
        var splitter2 = new ColorRect();
        splitter2.Color = new Godot.Color(0.6f, 0.4f, 0.7f, 0.6f);
        splitter2.Size = new Vector2(4, rightPanelHeight);
        splitter2.Position = new Vector2(splitterX2, titleY);
        panel.AddChild(splitter2);

        int portraitDisplayX = splitterX2 + padding;
        var portraitDisplaySize = new Vector2(portraitWidth, portraitHeight);

        var portraitDisplayPanel = new Panel();
        portraitDisplayPanel.Size = portraitDisplaySize;
        portraitDisplayPanel.Position = new Vector2(portraitDisplayX, titleY);
        var portraitDisplayStyle = new StyleBoxFlat
        {
            BgColor = new Godot.Color(0.06f, 0.04f, 0.1f, 0.6f),
            CornerRadiusBottomLeft = 14,
            CornerRadiusBottomRight = 14,
            CornerRadiusTopLeft = 14,
            CornerRadiusTopRight = 14,
            BorderColor = new Godot.Color(0.3f, 0.2f, 0.5f, 0.4f),
            BorderWidthBottom = 1,
            BorderWidthLeft = 1,
            BorderWidthRight = 1,
            BorderWidthTop = 1,
        };
        portraitDisplayPanel.AddThemeStyleboxOverride("panel", portraitDisplayStyle);
        panel.AddChild(portraitDisplayPanel);

        // The portrait area shows only this localized placeholder text.
        var portraitLabel = new Label();
        portraitLabel.Text = new LocString("gameplay_ui", "cg_gallery.portrait_placeholder").GetFormattedText();
        portraitLabel.HorizontalAlignment = HorizontalAlignment.Center;
        portraitLabel.VerticalAlignment = VerticalAlignment.Center;
        portraitLabel.Size = portraitDisplaySize;
        portraitLabel.Position = new Vector2(0, 0);
        portraitLabel.AddThemeFontSizeOverride("font_size", 22);
        portraitLabel.AddThemeColorOverride("font_color", new Godot.Color(0.4f, 0.3f, 0.5f, 0.6f));
        portraitDisplayPanel.AddChild(portraitLabel);

        var closeButton = new Button();
        closeButton.Text = new LocString("gameplay_ui", "cg_gallery.close").GetFormattedText();
        closeButton.Size = new Vector2(144, 52);
        // Centred horizontally in the panel, 66 px above its bottom edge.
        closeButton.Position = new Vector2((panelSize.X - 144) / 2f, panelSize.Y - 66);
        closeButton.AddThemeFontSizeOverride("font_size", 22);
        closeButton.Pressed += OnClosePressed;
        panel.AddChild(closeButton);
    }

    /// <summary>
    /// Builds one fixed-size cell: a styled background panel, a thumbnail, a caption and a
    /// transparent hit button on top that drives hover and click. Its handlers share the caller's
    /// tooltip and preview state.
    /// </summary>
    private Control CreateGridItem(int index, bool isUnlocked)
    {
        var container = new Control();
        container.CustomMinimumSize = new Vector2(ItemWidth, ItemHeight);
        container.Size = new Vector2(ItemWidth, ItemHeight);

        // The config may return null for an index; that case and a path with no resource both
        // count as having no CG file.
        var cgPath = CgGalleryConfig.GetCgPath(index);
        var hasCgFile = cgPath != null && ResourceLoader.Exists(cgPath);
        // Only a cell that is both unlocked and backed by an existing resource can be opened in
        // the preview.
        var isPreviewable = isUnlocked && hasCgFile;
        
        string tooltipText = "";
        // The tooltip follows the same three states: locked, unlocked without a file, and
        // previewable.
        if (!isUnlocked)
        {
            tooltipText = new LocString("gameplay_ui", "cg_gallery.tooltip_locked").GetFormattedText();
        }
        else if (!hasCgFile)
        {
            tooltipText = new LocString("gameplay_ui", "cg_gallery.tooltip_unfinished").GetFormattedText();
        }
        else
        {
            var descKey = $"cg_gallery.desc_{index}";
            var locString = new LocString("gameplay_ui", descKey);
            // A previewable cell whose description key is missing shows a one-based number, so
            // index 0 reads "CG #1".
            tooltipText = locString.Exists() ? locString.GetFormattedText() : $"CG #{index + 1}";
        }

        var borderPanel = new Panel();
        borderPanel.Size = new Vector2(ItemWidth, ItemHeight);
        borderPanel.Position = new Vector2(0, 0);

        Godot.Color borderColor;
        int borderWidth;
        Godot.Color bgColor;
        Godot.Color shadowColor;
        int shadowSize;
        
        // Style strength drops by state: previewable cells get the brightest border and an 8 px
        // glow, unlocked cells without a file a dimmer 3 px border and 4 px glow, locked cells a
        // grey border and no shadow.
        if (isPreviewable)
        {
            borderColor = new Godot.Color(1f, 0.3f, 0.7f, 1f);
            borderWidth = 4;
            bgColor = new Godot.Color(0.35f, 0.08f, 0.2f, 1f);
            shadowColor = new Godot.Color(1f, 0.3f, 0.6f, 0.3f);
            shadowSize = 8;
        }
        else if (isUnlocked)
        {
            borderColor = new Godot.Color(0.7f, 0.2f, 0.5f, 1f);
            borderWidth = 3;
            bgColor = new Godot.Color(0.35f, 0.08f, 0.2f, 1f);
            shadowColor = new Godot.Color(0.7f, 0.2f, 0.5f, 0.15f);
            shadowSize = 4;
        }
        else
        {
            borderColor = new Godot.Color(0.3f, 0.3f, 0.35f, 1f);
            borderWidth = 2;
            bgColor = new Godot.Color(0.15f, 0.12f, 0.15f, 1f);
            shadowColor = new Godot.Color(0f, 0f, 0f, 0f);
            shadowSize = 0;
        }

        var borderStyle = new StyleBoxFlat();
        borderStyle.BgColor = bgColor;
        borderStyle.BorderColor = borderColor;
        borderStyle.BorderWidthBottom = borderWidth;
        borderStyle.BorderWidthLeft = borderWidth;
        borderStyle.BorderWidthRight = borderWidth;
        borderStyle.BorderWidthTop = borderWidth;
        borderStyle.CornerRadiusBottomLeft = 10;
        borderStyle.CornerRadiusBottomRight = 10;
        borderStyle.CornerRadiusTopLeft = 10;
        borderStyle.CornerRadiusTopRight = 10;
        borderStyle.ShadowColor = shadowColor;
        borderStyle.ShadowSize = shadowSize;
        // Zero offset spreads the shadow evenly around the cell.
        borderStyle.ShadowOffset = new Vector2(0, 0);
        borderPanel.AddThemeStyleboxOverride("panel", borderStyle);
        container.AddChild(borderPanel);

        var textureRect = new TextureRect();
        // The thumbnail is inset 6 px on each side and leaves the bottom strip of the 106 px cell
        // for the caption, giving a 156x74 area.
        textureRect.Size = new Vector2(ItemWidth - 12, ItemHeight - 32);
        textureRect.Position = new Vector2(6, 6);
        textureRect.MouseFilter = Control.MouseFilterEnum.Ignore;

        // Each branch falls back to a solid 156x74 image when its texture cannot be loaded, so
        // every cell shows something: red for a failed CG, a darker pink for an unfinished one,
        // dark purple for a locked one.
        if (isUnlocked && hasCgFile)
        {
            var texture = ResourceLoader.Load<Texture2D>(cgPath);
            if (texture != null)
            {
                textureRect.Texture = texture;
            }
            else
            {
                var cgImage = Godot.Image.CreateEmpty(ItemWidth - 12, ItemHeight - 32, false, Godot.Image.Format.Rgba8);
                cgImage.Fill(new Godot.Color(0.8f, 0.2f, 0.2f, 1f));
                textureRect.Texture = ImageTexture.CreateFromImage(cgImage);
            }
        }
        else if (isUnlocked && !hasCgFile)
        {
            // Unlocked cells without their own file show this shared image instead.
            var unfinishedCgPath = "res://EVREVEL/ui/CG/sjcg00b.png";
            if (ResourceLoader.Exists(unfinishedCgPath))
            {
                var unfinishedTexture = ResourceLoader.Load<Texture2D>(unfinishedCgPath);
                if (unfinishedTexture != null)
                {
                    textureRect.Texture = unfinishedTexture;
                }
                else
                {
                    var unfinishedImage = Godot.Image.CreateEmpty(ItemWidth - 12, ItemHeight - 32, false, Godot.Image.Format.Rgba8);
                    unfinishedImage.Fill(new Godot.Color(0.5f, 0.15f, 0.3f, 1f));
                    textureRect.Texture = ImageTexture.CreateFromImage(unfinishedImage);
                }
            }
            else
            {
                var unfinishedImage = Godot.Image.CreateEmpty(ItemWidth - 12, ItemHeight - 32, false, Godot.Image.Format.Rgba8);
                unfinishedImage.Fill(new Godot.Color(0.5f, 0.15f, 0.3f, 1f));
                textureRect.Texture = ImageTexture.CreateFromImage(unfinishedImage);
            }
        }
        else
        {
            // Locked cells show this shared image instead.
            var lockedCgPath = "res://EVREVEL/ui/CG/sjcg00a.png";
            if (ResourceLoader.Exists(lockedCgPath))
            {
                var lockedTexture = ResourceLoader.Load<Texture2D>(lockedCgPath);
                if (lockedTexture != null)
                {
                    textureRect.Texture = lockedTexture;
                }
                else
                {
                    var lockedImage = Godot.Image.CreateEmpty(ItemWidth - 12, ItemHeight - 32, false, Godot.Image.Format.Rgba8);
                    lockedImage.Fill(new Godot.Color(0.2f, 0.15f, 0.25f, 1f));
                    textureRect.Texture = ImageTexture.CreateFromImage(lockedImage);
                }
            }
            else
            {
                var lockedImage = Godot.Image.CreateEmpty(ItemWidth - 12, ItemHeight - 32, false, Godot.Image.Format.Rgba8);
                lockedImage.Fill(new Godot.Color(0.2f, 0.15f, 0.25f, 1f));
                textureRect.Texture = ImageTexture.CreateFromImage(lockedImage);
            }
        }

        textureRect.ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize;
        textureRect.StretchMode = TextureRect.StretchModeEnum.KeepAspectCentered;
        container.AddChild(textureRect);

        var label = new Label();
        // Previewable cells have no caption; unlocked cells without a file show their one-based
        // number and locked cells a lock symbol.
        if (isPreviewable)
        {
            label.Text = "";
        }
        else
        {
            label.Text = isUnlocked ? $"#{index + 1}" : "🔒";
        }
        label.HorizontalAlignment = HorizontalAlignment.Center;
        label.Size = new Vector2(ItemWidth, 26);
        label.Position = new Vector2(0, 76);
        label.MouseFilter = Control.MouseFilterEnum.Ignore;
        label.AddThemeFontSizeOverride("font_size", 13);
        // The caption colour depends only on the unlocked flag, not on whether a file exists.
        label.AddThemeColorOverride("font_color", isUnlocked ? new Godot.Color(1f, 0.6f, 0.8f, 1f) : new Godot.Color(0.5f, 0.4f, 0.5f, 1f));
        container.AddChild(label);

        var button = new Button();
        button.Size = new Vector2(ItemWidth, ItemHeight);
        button.Position = new Vector2(0, 0);
        button.Flat = true;
        // The button is made fully transparent so only the cell beneath is seen; it exists to
        // catch mouse events over the whole cell.
        button.Modulate = new Godot.Color(1f, 1f, 1f, 0f);
        button.MouseFilter = Control.MouseFilterEnum.Stop;
        // Disabled for every cell that cannot be previewed; the hover handlers below are attached
        // for every cell regardless.
        button.Disabled = !isPreviewable;

        button.MouseEntered += () =>
        {
            _currentHoveredItem = container;
            // Uses the gallery's global mouse position, which matches the tooltip's position space
            // since the tooltip is a direct child of the full-screen gallery.
            var position = GetGlobalMousePosition();
            ShowCustomTooltip(tooltipText, position);
        };

        button.MouseExited += () =>
        {
            // Hides only when this cell is still the current one, so an exit arriving after
            // another cell's enter does not hide the newer tooltip.
            if (_currentHoveredItem == container)
            {
                _currentHoveredItem = null;
                HideCustomTooltip();
            }
        };

        if (isPreviewable)
        {
            // The click handler is wired only for previewable cells; it captures this cell's path
            // and index.
            button.Pressed += () =>
            {
                // cgPath is non-null whenever isPreviewable is true; the check satisfies its
                // nullable type.
                if (cgPath != null)
                {
                    ShowPreview(cgPath, index);
                }
            };
        }
        
        container.AddChild(button);

        return container;
    }

    private void OnClosePressed()
    {
        // Goes through the static Close, which queues this screen for freeing and clears the
        // shared reference.
        Close();
    }
}
