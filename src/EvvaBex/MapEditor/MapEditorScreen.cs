/*
 * Runs an interactive tile-map editor whose state sits in this class's fields: a grid of wall (1)
 * and walkable (0) cells, a per-tile quarter-wall bitmask, spawn points, decorations, towers,
 * monsters, heroes, painted lava tiles and triggers. Show, ShowFromTmx or ResumeFromPreview make
 * it active. The host then calls Update each frame, which routes input by priority: trigger panel,
 * pick-on-map modes, picker popups, unit settings panels, then hotkeys, name typing, camera, tool
 * buttons and painting. Draw renders the map in an isometric or flat view and then the UI over it.
 * SaveCurrentMap copies the state into the CustomMapData being edited and hands it to
 * MapEditorSaveLoad, and PreviewMap saves before starting a test run. Placed units carry positive
 * ids, made unique by EnsureUnitIds, so triggers can refer to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Core;
using App.Rendering;
using Effects2;
using Menus;

namespace EvvaBex.MapEditor
{
    /// <summary>
    /// Visual Map Editor screen for creating custom maps.
    /// </summary>
    internal class MapEditorScreen
    {
        /// <summary>
        /// Popup items are 80 px squares with 10 px gaps, 6 across with 4 rows visible; these
        /// constants size the popup rectangle and drive every popup hit test and draw loop, so
        /// clicks and drawing stay aligned only while all of them use the same values.
        /// </summary>
        private const int DecoItemSize = 80; // square popup item size
        private const int DecoColumns = 6;
        private const int DecoVisibleRows = 4;
        
        /// <summary>
        /// The map object being edited: a fresh one for a new map or a TMX import, or the caller's
        /// own instance when Show receives one, and SaveCurrentMap writes the editor state back
        /// into it.
        /// </summary>
        private CustomMapData _currentMap;
        /// <summary>
        /// Indexed [x, y] with x first; the painting tools write only 1 for a wall and 0 for a
        /// walkable tile, while ShowFromTmx copies the TMX wall mask cell for cell.
        /// </summary>
        private int[,] _grid;
        /// <summary>
        /// One byte per tile holding up to four quarter-wall bits; 0 means the tile has no quarter
        /// walls and draws nothing extra.
        /// </summary>
        private byte[,] _subGrid;
        private GameCamera _camera;
        private EditorTool _currentTool;
        /// <summary>
        /// Selects the isometric renderer and coordinate mapping; the V key flips it after
        /// converting the camera position so the view stays on the same spot.
        /// </summary>
        private bool _isoView = true;
        /// <summary>
        /// Drag-pan state: on the first frame a pan button is held, the mouse and camera positions
        /// are captured, and later frames move the camera relative to those two anchors until the
        /// button is released.
        /// </summary>
        private bool _isPanning;
        private Vector2 _panStartPos;
        private Vector2 _cameraStartPos;

        // Tool panel state
        private Rectangle _toolPanelBounds;
        /// <summary>
        /// Filled by InitializeToolButtons, which clears the list first, so rebuilding the layout
        /// on every Show does not duplicate buttons.
        /// </summary>
        private List<ToolButton> _toolButtons = new List<ToolButton>();
        private Rectangle _savePanelBounds;
        private Rectangle _previewButtonBounds;
        private bool _showSaveDialog;
        /// <summary>
        /// Set by clicking the name field; while true, HandleKeyboardInput ignores hotkeys and
        /// Update sends keys to HandleMapNameInput instead of moving the camera or painting.
        /// </summary>
        private bool _isTypingMapName;
        private string _mapNameInput = "New Map";

        // Colors
        private readonly Color _wallColor = new Color(60, 50, 70);
        private readonly Color _walkableColor = new Color(40, 35, 50);
        private readonly Color _gridLineColor = new Color(80, 70, 90) * 0.5f;
        private readonly Color _playerSpawnColor = Color.LimeGreen;
        private readonly Color _mobSpawnerColor = Color.Red;
        private readonly Color _toolPanelBg = new Color(25, 20, 35) * 0.95f;
        private readonly Color _buttonColor = new Color(138, 43, 226);
        private readonly Color _buttonHoverColor = new Color(168, 73, 255);
        private readonly Color _previewButtonColor = new Color(50, 180, 80);
        private readonly Color _previewHoverColor = new Color(80, 220, 110);

        // Grid data
        private List<Point> _playerSpawns = new List<Point>();
        /// <summary>
        /// Mob spawner tiles without duplicates; the player spawn list above is indexed by slot
        /// number and uses (-1, -1) for slots not yet placed.
        /// </summary>
        private List<Point> _mobSpawners = new List<Point>();
        private List<MapDecoration> _decorations = new List<MapDecoration>();
        private List<PlacedTowerData> _placedTowers = new List<PlacedTowerData>();
        /// <summary>
        /// Picker catalogues built once in the constructor; entries with a null texture are left
        /// out, so a popup index is a position in these lists, not a fixed id.
        /// </summary>
        private List<DecorationEntry> _availableDecorations = new List<DecorationEntry>();
        private List<DecorationEntry> _availableTowers = new List<DecorationEntry>();
        // Reusable gear crafted in the editor
        private List<CustomItemData> _customItems = new List<CustomItemData>();
        /// <summary>
        /// Each unit panel edits one placed unit object directly; the constructor wires their
        /// delete and add-trigger callbacks back into this class's lists.
        /// </summary>
        private TowerEditorPanel _towerPanel;
        /// <summary>
        /// Which player spawn slot the spawn tool writes; Tab cycles it through 0 to 3.
        /// </summary>
        private int _currentSpawnIndex = 0;

        // Tower placement
        private string _selectedTowerType = null;
        /// <summary>
        /// The tower tool places nothing while _selectedTowerType is still null, so a tower must be
        /// chosen in this popup first.
        /// </summary>
        private bool _showTowerPopup = false;
        private int _towerScrollOffset = 0;
        
        // Decoration placement
        private string _selectedDecoration = null;
        private bool _showDecorationPopup = false;
        /// <summary>
        /// One rectangle shared by the decoration, tower and monster popups for both hit testing
        /// and drawing; Update recomputes it every frame.
        /// </summary>
        private Rectangle _decorationPopupBounds;
        private int _decorationScrollOffset = 0;

        // Monster placement
        private List<PlacedMonsterData> _placedMonsters = new List<PlacedMonsterData>();
        private List<MonsterEntry> _availableMonsters = new List<MonsterEntry>();
        private MonsterEditorPanel _monsterPanel;
        /// <summary>
        /// Starts at 0, and placement requires a value above zero, so the monster tool does nothing
        /// until a type is picked in the popup.
        /// </summary>
        private int _selectedMonsterType = 0;
        private bool _showMonsterPopup;
        private int _monsterScrollOffset;

        // Hero placement
        private List<PlacedHeroData> _placedHeroes = new List<PlacedHeroData>();
        private HeroEditorPanel _heroPanel;

        // Lava painting
        private HashSet<Point> _lavaTiles = new HashSet<Point>();
        private string _lavaStyle = "Lava";   // visual skin for painted lava tiles
        /// <summary>
        /// Cycle order for the B key; the lava texture and colour helpers send any value outside
        /// the named cases to their default branch.
        /// </summary>
        private static readonly string[] LavaStyles = { "Lava", "Ice", "Desert", "Water" };
        
        // Custom TMX backdrop
        private string _tmxPath = "";

        // Triggers + unit-reference ids
        private List<MapTriggerData> _triggers = new List<MapTriggerData>();
        private TriggerEditorPanel _triggerPanel;
        /// <summary>
        /// Next id handed to a placed unit; EnsureUnitIds resets it above every kept id and each
        /// new placement increments it.
        /// </summary>
        private int _nextUnitId = 1;
        /// <summary>
        /// Recomputed at the start of every Draw from the scaled mouse; (-1, -1) means the cursor
        /// is off the grid and no highlight is drawn.
        /// </summary>
        private Point _hoverTile = new Point(-1, -1);
        /// <summary>
        /// Ids of units referenced by any trigger event or condition, rebuilt in every Draw and
        /// read by DrawTriggerBadge.
        /// </summary>
        private readonly HashSet<int> _triggerUnitIds = new HashSet<int>();
        /// <summary>
        /// Key-to-texture lookups filled together with the catalogues; drawing placed decorations,
        /// towers and monsters goes through them, so an item whose key is missing here is skipped
        /// when drawing.
        /// </summary>
        private readonly Dictionary<string, Texture2D> _decoTexByKey = new Dictionary<string, Texture2D>();
        private readonly Dictionary<string, Texture2D> _towerTexByKey = new Dictionary<string, Texture2D>();
        private readonly Dictionary<int, MonsterEntry> _monsterEntryById = new Dictionary<int, MonsterEntry>();
        private Rectangle _triggersButtonBounds;

        // "Pick on map" mode: a click records the tile or unit for a trigger condition
        private MapTriggerData _pickUnitTrigger;
        /// <summary>
        /// A non-null pick trigger turns on a pick mode in Update; the paired condition or action
        /// receives the result, and when it is null the trigger's own event unit or event tile is
        /// set instead.
        /// </summary>
        private TriggerConditionData _pickUnitCondition;
        private MapTriggerData _pickTileTrigger;
        private TriggerActionData _pickTileAction;

        // Per-tile coordinate labels drawn above the grid when zoomed in (cached)
        private string[,] _coordLabels;
        /// <summary>
        /// Returns the "x, y" label for a tile from a cache that is rebuilt whenever the grid
        /// dimensions change, so the strings are not rebuilt every frame; tile (3, 7) gives "3, 7".
        /// Coordinates must lie inside the grid or the array access throws.
        /// </summary>
        private string CoordLabel(int x, int y)
        {
            if (_coordLabels == null || _coordLabels.GetLength(0) != _gridWidth || _coordLabels.GetLength(1) != _gridHeight)
            {
                _coordLabels = new string[_gridWidth, _gridHeight];
                for (int cx = 0; cx < _gridWidth; cx++)
                    for (int cy = 0; cy < _gridHeight; cy++)
                        _coordLabels[cx, cy] = cx + ", " + cy;
            }
            return _coordLabels[x, y];
        }

        // Editor settings
        private int _tileSize = 300;
        /// <summary>
        /// New maps use 60 by 60 tiles, loaded maps take their saved size, and TMX imports take the
        /// TMX column and row counts.
        /// </summary>
        private int _gridWidth = 60;
        private int _gridHeight = 60;

        // XNA
        private Texture2D _pixel;
        private SpriteFont _font;
        private TileMapRenderer _tmxRenderer;

        /// <summary>
        /// Update and Draw return immediately while this is false; Show, ShowFromTmx and
        /// ResumeFromPreview set it and Hide clears it.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Builds the catalogues and panels once. The delete callbacks read the list fields when
        /// they run, not when the lambda is created, so a delete removes the unit from whichever
        /// list is current, including lists swapped in later by Show.
        /// </summary>
        public MapEditorScreen()
        {
            _pixel = GameSession.GetInstance().textures.GetTexture01();
            _font = GameSession.GetInstance().Font;
            InitializeToolButtons();
            InitializeAvailableDecorations();
            InitializeAvailableTowers();
            InitializeAvailableMonsters();
            _towerPanel = new TowerEditorPanel(_font, _pixel);
            _towerPanel.OnDeleteRequested = pt => _placedTowers.Remove(pt);
            _monsterPanel = new MonsterEditorPanel(_font, _pixel);
            _monsterPanel.OnDeleteRequested = pm => _placedMonsters.Remove(pm);
            _heroPanel = new HeroEditorPanel(_font, _pixel);
            _heroPanel.OnDeleteRequested = ph => _placedHeroes.Remove(ph);
            _triggerPanel = new TriggerEditorPanel(_font, _pixel);
            // Each add-trigger button first makes sure the unit has an id, then creates a "dies"
            // trigger named after the tower's custom name or type, the monster's enum name, or the
            // hero class.
            _towerPanel.OnAddTriggerRequested = pt => CreateUnitTrigger(EnsureUnitId(pt), string.IsNullOrEmpty(pt.CustomName) ? pt.Type : pt.CustomName);
            _monsterPanel.OnAddTriggerRequested = pm => CreateUnitTrigger(EnsureUnitId(pm), Enum.GetName(typeof(MonsterType), pm.TypeId) ?? "Monster");
            _heroPanel.OnAddTriggerRequested = ph => CreateUnitTrigger(EnsureUnitId(ph), "Hero " + ph.HeroClass);
            // DescribeUnit turns trigger unit ids into readable labels; the pick requests store
            // the trigger plus its condition or action, and Update enters pick mode once the
            // trigger panel no longer reports itself open.
            _triggerPanel.DescribeUnit = DescribeUnit;
            _triggerPanel.OnPickUnitRequested = (trig, cond) => { _pickUnitTrigger = trig; _pickUnitCondition = cond; };
            _triggerPanel.OnPickTileRequested = (trig, act) => { _pickTileTrigger = trig; _pickTileAction = act; };
        }

        // ---- Stable unit ids (used by trigger references) ----
        private int EnsureUnitId(PlacedTowerData pt) { if (pt.Id <= 0) pt.Id = _nextUnitId++; return pt.Id; }
        private int EnsureUnitId(PlacedMonsterData pm) { if (pm.Id <= 0) pm.Id = _nextUnitId++; return pm.Id; }
        private int EnsureUnitId(PlacedHeroData ph) { if (ph.Id <= 0) ph.Id = _nextUnitId++; return ph.Id; }

        /// <summary>
        /// Two passes over towers, then monsters, then heroes. The first keeps the first occurrence
        /// of each positive id, zeroes duplicates and non-positive ids, and raises _nextUnitId
        /// above the largest kept id; the second hands fresh ids to the zeroed units. Example: two
        /// towers with id 3 and a monster with 0 end as tower 3, tower 4 and monster 5, with
        /// _nextUnitId at 6. Trigger references to a duplicated id keep pointing at the unit that
        /// retained it.
        /// </summary>
        private void EnsureUnitIds() // on show/load: keep ids unique, fill missing
        {
            System.Collections.Generic.HashSet<int> seen = new System.Collections.Generic.HashSet<int>();
            void Track(int id) { if (id >= _nextUnitId) _nextUnitId = id + 1; }
            _nextUnitId = 1;
            foreach (PlacedTowerData pt in _placedTowers) { if (pt.Id > 0 && seen.Add(pt.Id)) Track(pt.Id); else pt.Id = 0; }
            foreach (PlacedMonsterData pm in _placedMonsters) { if (pm.Id > 0 && seen.Add(pm.Id)) Track(pm.Id); else pm.Id = 0; }
            foreach (PlacedHeroData ph in _placedHeroes) { if (ph.Id > 0 && seen.Add(ph.Id)) Track(ph.Id); else ph.Id = 0; }
            foreach (PlacedTowerData pt in _placedTowers) if (pt.Id == 0) pt.Id = _nextUnitId++;
            foreach (PlacedMonsterData pm in _placedMonsters) if (pm.Id == 0) pm.Id = _nextUnitId++;
            foreach (PlacedHeroData ph in _placedHeroes) if (ph.Id == 0) ph.Id = _nextUnitId++;
        }

        /// <summary>
        /// Searches towers, then monsters, then heroes for the id and formats "name (x,y)"; an id
        /// found in none of them yields text such as "unit #12 (deleted?)".
        /// </summary>
        private string DescribeUnit(int id)
        {
            PlacedTowerData t = _placedTowers.FirstOrDefault(x => x.Id == id);
            if (t != null) return (string.IsNullOrEmpty(t.CustomName) ? t.Type : t.CustomName) + " (" + t.TileX + "," + t.TileY + ")";
            PlacedMonsterData m = _placedMonsters.FirstOrDefault(x => x.Id == id);
            if (m != null) return Enum.GetName(typeof(MonsterType), m.TypeId) + " (" + m.TileX + "," + m.TileY + ")";
            PlacedHeroData h = _placedHeroes.FirstOrDefault(x => x.Id == id);
            if (h != null) return "Hero " + h.HeroClass + " (" + h.TileX + "," + h.TileY + ")";
            return "unit #" + id + " (deleted?)";
        }

        /// <summary>
        /// When several kinds of unit share a tile, a tower wins over a monster and a monster over
        /// a hero. A unit found without an id gets one here, so a positive result always names a
        /// unit and 0 only means the tile is empty.
        /// </summary>
        private int UnitIdAtTile(int tileX, int tileY) // 0 if none (assigns an id if needed)
        {
            PlacedTowerData pt = _placedTowers.FirstOrDefault(p => p.TileX == tileX && p.TileY == tileY);
            if (pt != null) return EnsureUnitId(pt);
            PlacedMonsterData pm = _placedMonsters.FirstOrDefault(p => p.TileX == tileX && p.TileY == tileY);
            if (pm != null) return EnsureUnitId(pm);
            PlacedHeroData ph = _placedHeroes.FirstOrDefault(p => p.TileX == tileX && p.TileY == tileY);
            if (ph != null) return EnsureUnitId(ph);
            return 0;
        }

        /// <summary>Quick path: add a trigger that fires when the unit dies, and open it.</summary>
        private void CreateUnitTrigger(int unitId, string unitName)
        {
            // The trigger fires on "UnitDies" for the given id. The unit panels are closed before
            // the trigger panel opens because Update gives all input to the trigger panel while it
            // is open.
            MapTriggerData trig = new MapTriggerData { Name = unitName + " dies", Event = "UnitDies", EventUnitId = unitId };
            _triggers.Add(trig);
            _towerPanel.Close(); _monsterPanel.Close(); _heroPanel.Close();
            _triggerPanel.OpenTrigger(_triggers, trig);
        }

        /// <summary>
        /// Fills the shared sprite table, then walks every MonsterType value. Types whose sprite
        /// has no texture are skipped, so they neither appear in the popup nor get drawn when
        /// placed, since DrawPlacedMonsters looks them up in _monsterEntryById.
        /// </summary>
        private void InitializeAvailableMonsters() // every MonsterType + its sprite/frame
        {
            _availableMonsters.Clear();
            _monsterEntryById.Clear();
            EntryTable.Populate(GameSession.GetInstance().textures);
            foreach (MonsterType t in System.Enum.GetValues(typeof(MonsterType)))
            {
                MonsterSprite ms = EntryTable.Find((int)t);
                if (ms.Texture == null) continue;
                MonsterEntry entry = new MonsterEntry { TypeId = (int)t, Name = t.ToString(), Texture = ms.Texture, FrameW = ms.FrameWidth, FrameH = ms.FrameHeight };
                _availableMonsters.Add(entry);
                _monsterEntryById[(int)t] = entry;
            }
        }

        /// <summary>
        /// Tower keys are the display names themselves, and PlacedTowerData.Type stores the same
        /// string, so DrawPlacedTowers finds the texture by type; renaming an entry here hides
        /// towers saved under the old name.
        /// </summary>
        private void InitializeAvailableTowers()
        {
            _availableTowers.Clear();
            _towerTexByKey.Clear();
            ArtCatalog a = GameSession.GetInstance().textures;
            AddTowerEntry("Tree of Life", a.GetTexture132());
            AddTowerEntry("Gold Mine", a.GetTexture132());
            AddTowerEntry("Healing Tower", a.GetTexture132());
            AddTowerEntry("Chi Tower", a.GetTexture132());
            AddTowerEntry("Electric Tower", a.GetTexture132());
            AddTowerEntry("Fire Tower", a.GetTexture132());
            AddTowerEntry("Ice Tower", a.GetTexture132());
            AddTowerEntry("Earth Tower", a.GetTexture132());
            AddTowerEntry("Poison Tower", a.GetTexture132());
            AddTowerEntry("Sun Tower", a.GetTexture132());
            AddTowerEntry("Havoc Tower", a.GetTexture132());
            AddTowerEntry("Junk Tower", a.GetTexture132());
            AddTowerEntry("Divine Tower", a.GetTexture132());
            AddTowerEntry("Radiation Tower", a.GetTexture132());
            AddTowerEntry("Blossom Tower", a.GetTexture132());
            AddTowerEntry("Missile Tower", a.GetTexture132());
            AddTowerEntry("Nova Tower", a.GetTexture132());
            AddTowerEntry("Mystic Tower", a.GetTexture132());
            AddTowerEntry("Ghostly Generator", a.GetTexture132());
            AddTowerEntry("Ethereal Tower", a.GetTexture132());
        }

        /// <summary>
        /// A null texture drops the entry from both the picker and the lookup rather than adding an
        /// item that would draw nothing.
        /// </summary>
        private void AddTowerEntry(string type, Texture2D texture)
        {
            if (texture != null)
            {
                _availableTowers.Add(new DecorationEntry { Key = type, Name = type, Texture = texture });
                _towerTexByKey[type] = texture;
            }
        }

        /// <summary>
        /// Lays out twelve tool buttons in one column at x = 20, starting at y = 120 with a 70 px
        /// step (60 px button plus 10 px gap), so the last one, the eraser, sits at y = 890. It
        /// also computes the save panel, its buttons and the centred popup from the current screen
        /// size; Show calls it again so the layout matches the screen at that moment.
        /// </summary>
        private void InitializeToolButtons()
        {
            _toolButtons.Clear();
            
            int buttonSize = 60;
            int padding = 10;
            int startY = 120;
            int startX = 20;

            ArtCatalog a = GameSession.GetInstance().textures;
            _toolButtons.Add(new ToolButton { Tool = EditorTool.SelectTower, Label = "Cursor", Bounds = new Rectangle(startX, startY, buttonSize, buttonSize), Hotkey = "C", Icon = null });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceWall, Label = "Wall", Bounds = new Rectangle(startX, startY + (buttonSize + padding), buttonSize, buttonSize), Hotkey = "1", Icon = a.GetTexture03() });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceWalkable, Label = "Path", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 2, buttonSize, buttonSize), Hotkey = "2", Icon = a.GetTile09() }); // path uses grass
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlacePlayerSpawn, Label = "Spawn", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 3, buttonSize, buttonSize), Hotkey = "3", Icon = a.GetTexture22() }); // hero head image
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceMobSpawner, Label = "Mob", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 4, buttonSize, buttonSize), Hotkey = "4", Icon = a.GetTexture052() }); // mob spawner
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceDecoration, Label = "Deco", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 5, buttonSize, buttonSize), Hotkey = "5", Icon = a.GetTexture69() }); // example decoration icon
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceQuarterWall, Label = "1/4", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 6, buttonSize, buttonSize), Hotkey = "Q", Icon = a.GetTexture03() });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceTower, Label = "Tower", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 7, buttonSize, buttonSize), Hotkey = "6", Icon = a.GetTexture132() });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceMonster, Label = "Mnstr", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 8, buttonSize, buttonSize), Hotkey = "8", Icon = a.GetTexture56() });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceHero, Label = "Hero", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 9, buttonSize, buttonSize), Hotkey = "9", Icon = a.GetTexture22() });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.PlaceLava, Label = "Lava", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 10, buttonSize, buttonSize), Hotkey = "0", Icon = a.GetTile18() });
            _toolButtons.Add(new ToolButton { Tool = EditorTool.Eraser, Label = "Erase", Bounds = new Rectangle(startX, startY + (buttonSize + padding) * 11, buttonSize, buttonSize), Hotkey = "E", Icon = null }); // eraser uses X

            // Tool panel bounds
            int panelWidth = buttonSize + padding * 2;
            // The panel covers the start offset plus twelve steps: 120 + 70 × 12 + 10 = 970 px
            // tall, drawn from y = 10; HandleMapEditing and the pick handlers use this rectangle
            // to ignore map clicks beneath it.
            int panelHeight = startY + (buttonSize + padding) * 12 + padding;
            _toolPanelBounds = new Rectangle(10, 10, panelWidth, panelHeight);

            // Save panel bounds (right side)
            _savePanelBounds = new Rectangle(GameSession.GetInstance().ScreenWidth - 200 - 20, 10, 200, 220);
            // The save panel is 200 × 220 px, 20 px from the right edge. Inside it the name field
            // sits at +30, Save at +70, Preview at +120 and Triggers at +170; these offsets must
            // match wherever the buttons are hit-tested and drawn.
            _previewButtonBounds = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 120, _savePanelBounds.Width - 20, 40);
            _triggersButtonBounds = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 170, _savePanelBounds.Width - 20, 40);

            // Decoration popup bounds
            int popupWidth = DecoColumns * (DecoItemSize + 10) + 40;
            // Popup size is 6 × 90 + 40 = 580 px wide and 4 × 90 + 80 = 440 px tall, leaving room
            // for the title row above the item grid; it is centred on the screen.
            int popupHeight = DecoVisibleRows * (DecoItemSize + 10) + 80;
            _decorationPopupBounds = new Rectangle(
                (GameSession.GetInstance().ScreenWidth - popupWidth) / 2,
                (GameSession.GetInstance().ScreenHeight - popupHeight) / 2,
                popupWidth,
                popupHeight);
        }

        /// <summary>
        /// Decoration keys are lower-case ids stored in MapDecoration.TextureKey, separate from the
        /// display names, and several keys share one texture. Entries with a null texture are
        /// skipped, and _decoTexByKey is what the draw code uses to resolve saved keys.
        /// </summary>
        private void InitializeAvailableDecorations()
        {
            _availableDecorations.Clear();
            _decoTexByKey.Clear();
            ArtCatalog a = GameSession.GetInstance().textures;
            AddDecoration("treeoflife", "Tree of Life", a.GetTexture132());
            AddDecoration("healingtower", "Healing Tower", a.GetTexture132());
            AddDecoration("goldmine", "Gold Mine", a.GetTexture132());
            AddDecoration("goldenwall", "Golden Shop", a.GetTexture132());
            AddDecoration("wagwanwall", "Corvin's Wall", a.GetTexture03());
            AddDecoration("oppiewall", "Lysa's Wall", a.GetTexture03());
            AddDecoration("chitower", "Chi Tower", a.GetTexture132());
            AddDecoration("electrictower", "Electric Tower", a.GetTexture132());
            AddDecoration("firetower", "Fire Tower", a.GetTexture132());
            AddDecoration("icetower", "Ice Tower", a.GetTexture132());
            AddDecoration("earthtower", "Earth Tower", a.GetTexture132());
            AddDecoration("poisontower", "Poison Tower", a.GetTexture132());
            AddDecoration("suntower", "Sun Tower", a.GetTexture132());
            AddDecoration("havoctower", "Havoc Tower", a.GetTexture132());
            AddDecoration("junktower", "Junk Tower", a.GetTexture132());
            AddDecoration("divinetower", "Divine Tower", a.GetTexture132());
            AddDecoration("radiationtower", "Radiation Tower", a.GetTexture132());
            AddDecoration("blossomtower", "Blossom Tower", a.GetTexture132());
            AddDecoration("missiletower", "Missile Tower", a.GetTexture132());
            AddDecoration("novatower", "Nova Tower", a.GetTexture132());
            AddDecoration("mystictower", "Mystic Tower", a.GetTexture132());
            AddDecoration("spirittower", "Ghostly Generator", a.GetTexture132());
            AddDecoration("etherealtower", "Ethereal Tower", a.GetTexture132());
            AddDecoration("frosttrap", "Frost Trap", a.GetTexture132());
            AddDecoration("firetrap", "Fire Trap", a.GetTexture132());
            AddDecoration("crystal1", "Crystal 1", a.GetTexture69());
            AddDecoration("crystal2", "Crystal 2", a.GetTexture70());
            AddDecoration("crystal3", "Crystal 3", a.GetTexture71());
            AddDecoration("crystal4", "Crystal 4", a.GetTexture72());
            AddDecoration("grass1", "Grass 1", a.GetTile09());
            AddDecoration("grass2", "Grass 2", a.GetTile10());
            AddDecoration("grass3", "Grass 3", a.GetTile13());
            AddDecoration("flower1", "Flower 1", a.GetSprite01());
            AddDecoration("flower2", "Flower 2", a.GetSprite02());
            AddDecoration("flower3", "Flower 3", a.GetTexture63());
            AddDecoration("walltexture", "Wall Texture", a.GetTexture03());
            AddDecoration("borderwallTexture", "Border Wall", a.GetTexture27());
            AddDecoration("mobspawner", "Mob Spawner", a.GetTexture052());
            AddDecoration("menubutton", "Menu Button", a.GetTexture01());
            AddDecoration("menubg", "Menu BG", a.GetTexture01());
        }

        private void AddDecoration(string key, string name, Texture2D texture)
        {
            if (texture != null)
            {
                _availableDecorations.Add(new DecorationEntry { Key = key, Name = name, Texture = texture });
                _decoTexByKey[key] = texture;
            }
        }

        /// <summary>
        /// Show the editor and optionally load an existing map.
        /// </summary>
        public void Show(CustomMapData existingMap = null)
        {
            // Popups are reset and any TMX backdrop is released first, so a backdrop from the
            // previous session never lingers under the map being opened.
            IsActive = true;
            _showDecorationPopup = false;
            _selectedDecoration = null;
            DisposeTmxBackdrop();

            if (existingMap != null)
            {
                // Editing/previewing an existing map: restore ALL of its data
                _currentMap = existingMap;
                _mapNameInput = existingMap.Name;
                _grid = existingMap.GetGridAsArray();
                _gridWidth = existingMap.GridWidth;
                _gridHeight = existingMap.GridHeight;
                _tileSize = existingMap.TileSize;
                // A map whose GetSubGridAsArray returns null gets an all-zero mask of the grid
                // size, so the quarter-wall drawing and toggling code always has an array to
                // index.
                _subGrid = existingMap.GetSubGridAsArray() ?? new byte[_gridWidth, _gridHeight];
                // Spawn points and lava are stored as PointData and converted back to XNA Points;
                // a null list becomes an empty one.
                _playerSpawns = existingMap.PlayerSpawns?.Select(p => p.ToPoint()).ToList() ?? new List<Point>();
                _mobSpawners = existingMap.MobSpawners?.Select(p => p.ToPoint()).ToList() ?? new List<Point>();
                // ToList makes new lists, so adding or removing units here leaves the caller's
                // lists alone until a save assigns them back; the element objects are shared,
                // though, so editing a unit changes it in existingMap straight away.
                _decorations = existingMap.Decorations?.ToList() ?? new List<MapDecoration>();
                _placedTowers = existingMap.Towers?.ToList() ?? new List<PlacedTowerData>();
                _customItems = existingMap.CustomItems?.ToList() ?? new List<CustomItemData>();
                _placedMonsters = existingMap.Monsters?.ToList() ?? new List<PlacedMonsterData>();
                _placedHeroes = existingMap.Heroes?.ToList() ?? new List<PlacedHeroData>();
                _lavaTiles = existingMap.LavaTiles != null ? new HashSet<Point>(existingMap.LavaTiles.Select(p => p.ToPoint())) : new HashSet<Point>();
                // An empty saved style falls back to "Lava"; any other value is kept as loaded and
                // moves to "Lava" on the next B press.
                _lavaStyle = string.IsNullOrEmpty(existingMap.LavaStyle) ? "Lava" : existingMap.LavaStyle;
                _triggers = existingMap.Triggers?.ToList() ?? new List<MapTriggerData>();
                _tmxPath = existingMap.TmxPath ?? "";
                // A map with a TMX path reloads the backdrop and switches to flat view, because
                // only DrawGrid renders the backdrop; without one the view mode carries over from
                // the previous session.
                if (!string.IsNullOrWhiteSpace(_tmxPath)) { TryLoadTmxBackdrop(_tmxPath); _isoView = false; }
            }
            else
            {
                // Create new map
                _currentMap = new CustomMapData();
                _mapNameInput = "New Map";
                _gridWidth = 60;
                _gridHeight = 60;
                _grid = new int[_gridWidth, _gridHeight];
                _subGrid = new byte[_gridWidth, _gridHeight];

                // Initialize with walls
                for (int x = 0; x < _gridWidth; x++)
                    for (int y = 0; y < _gridHeight; y++)
                        _grid[x, y] = 1;

                // Empty map data
                _playerSpawns = new List<Point>();
                _mobSpawners = new List<Point>();
                _decorations = new List<MapDecoration>();
                _placedTowers = new List<PlacedTowerData>();
                _customItems = new List<CustomItemData>();
                _placedMonsters = new List<PlacedMonsterData>();
                _placedHeroes = new List<PlacedHeroData>();
                _lavaTiles = new HashSet<Point>();
                _lavaStyle = "Lava";
                _triggers = new List<MapTriggerData>();
                _tmxPath = "";
            }
            // All panels and any pending pick mode are cleared, because they hold references into
            // the previous map's lists.
            _towerPanel.Close();
            _monsterPanel.Close();
            _heroPanel.Close();
            _triggerPanel.Close();
            _pickUnitTrigger = null; _pickUnitCondition = null; _pickTileTrigger = null; _pickTileAction = null;
            // Ids are made unique before any editing, so trigger references and new placements
            // never share an id.
            EnsureUnitIds();
            _currentTool = EditorTool.SelectTower;

            // Camera
            _camera = new GameCamera(GameSession.GetInstance().GraphicsDevice.Viewport);
            // The camera starts on the map centre at zoom 0.3; for the default 60 × 60 grid with
            // 300-unit tiles that centre is (9000, 9000) in flat units, converted through
            // IsoGrid.WorldToScreen when the iso view is on.
            Vector2 mapCenter = new Vector2(_gridWidth * _tileSize / 2, _gridHeight * _tileSize / 2);
            _camera.Position = _isoView ? IsoGrid.WorldToScreen(mapCenter.X, mapCenter.Y) : mapCenter;
            _camera.Zoom = 0.3f;

            // Rebuilt here so the save panel and popup use the screen size at the time the editor
            // opens.
            InitializeToolButtons();
        }

        public void Hide()
        {
            // Only deactivates and frees the backdrop; the map data stays in the fields until the
            // next Show or ShowFromTmx replaces it.
            IsActive = false;
            _showDecorationPopup = false; // don't let a popup "steal" the next click after Escape
            DisposeTmxBackdrop();
        }

        /// <summary>Open the editor for a custom TMX: the backdrop is rendered behind the grid and
        /// its wall mask seeds the grid so the user can fine-tune.</summary>
        public void ShowFromTmx(string tmxPath)
        {
            IsActive = true;
            _showDecorationPopup = false;
            _selectedDecoration = null;
            DisposeTmxBackdrop();

            MapLoader.TileMap tmx;
            // If the TMX cannot be loaded, the error is queued as an on-screen message and a blank
            // new map opens instead, so the editor is never left half set up.
            try { tmx = MapLoader.LoadMap(tmxPath, null); }
            catch (System.Exception ex) { GameSession.GetInstance().Messages.Add("[Map Editor] Failed to load TMX: " + ex.Message); GameSession.GetInstance().MessageTimes.Add(0f); Show(null); return; }

            _tmxPath = tmxPath;
            _isoView = false;
            _currentMap = new CustomMapData { TmxPath = tmxPath };
            _mapNameInput = System.IO.Path.GetFileNameWithoutExtension(tmxPath);
            _tileSize = 300;
            // Grid size comes from the TMX column and row counts, at least one tile each way, and
            // tiles use 300 world units whatever the TMX tile size.
            _gridWidth = System.Math.Max(1, tmx.Columns);
            _gridHeight = System.Math.Max(1, tmx.Rows);
            _grid = new int[_gridWidth, _gridHeight];
            _subGrid = new byte[_gridWidth, _gridHeight];
            // The TMX wall mask seeds the grid cell for cell with the same [x, y] indexing, and
            // the user then adjusts it with the painting tools.
            for (int y = 0; y < _gridHeight; y++)
                for (int x = 0; x < _gridWidth; x++)
                    _grid[x, y] = tmx.WallMask[x, y];

            _playerSpawns = new List<Point>(); _mobSpawners = new List<Point>(); _decorations = new List<MapDecoration>();
            _placedTowers = new List<PlacedTowerData>(); _customItems = new List<CustomItemData>(); _placedMonsters = new List<PlacedMonsterData>();
            _placedHeroes = new List<PlacedHeroData>(); _lavaTiles = new HashSet<Point>(); _lavaStyle = "Lava"; _triggers = new List<MapTriggerData>();
            _towerPanel.Close(); _monsterPanel.Close(); _heroPanel.Close(); _triggerPanel.Close();
            _pickUnitTrigger = null; _pickUnitCondition = null; _pickTileTrigger = null; _pickTileAction = null;
            EnsureUnitIds();
            _currentTool = EditorTool.SelectTower;

            // Renderer failure is caught separately, so the map still opens with walls drawn as
            // plain fills; _tmxRenderer is already null from DisposeTmxBackdrop above.
            try { _tmxRenderer = new TileMapRenderer(tmx, GameSession.GetInstance().GraphicsDevice) { VisibleLayers = TileMap.Zoom() }; }
            catch (System.Exception) { /* leave backdrop null; walls still visible via fill */ }

            _camera = new GameCamera(GameSession.GetInstance().GraphicsDevice.Viewport);
            Vector2 mapCenter = new Vector2(_gridWidth * _tileSize / 2, _gridHeight * _tileSize / 2);
            _camera.Position = _isoView ? IsoGrid.WorldToScreen(mapCenter.X, mapCenter.Y) : mapCenter;
            _camera.Zoom = 0.3f;
            InitializeToolButtons();
        }

        /// <summary>
        /// Loads the TMX again and builds a renderer, leaving _tmxRenderer null on any exception;
        /// the drawing code treats null as having no backdrop.
        /// </summary>
        private void TryLoadTmxBackdrop(string tmxPath)
        {
            try { _tmxRenderer = new TileMapRenderer(MapLoader.LoadMap(tmxPath, null), GameSession.GetInstance().GraphicsDevice) { VisibleLayers = TileMap.Zoom() }; }
            catch (System.Exception) { _tmxRenderer = null; }
        }

        /// <summary>
        /// Disposes the renderer if there is one and clears the field, so a second call does
        /// nothing.
        /// </summary>
        private void DisposeTmxBackdrop()
        {
            _tmxRenderer?.Dispose();
            _tmxRenderer = null;
        }

        /// <summary>
        /// Per-frame input router. The first consumer that matches in the order below returns
        /// early, so a lower layer never sees input meant for an overlay above it. The camera
        /// transform is refreshed at the end of both paths that can move the camera.
        /// </summary>
        public void Update(GameTime gameTime, MouseState mouse, KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            if (!IsActive) return;

            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The save panel and popup rectangles are recomputed every frame so they follow a
            // change of screen size; the tool panel stays anchored top-left.
            _savePanelBounds = new Rectangle(GameSession.GetInstance().ScreenWidth - 200 - 20, 10, 200, 220);
            _previewButtonBounds = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 120, _savePanelBounds.Width - 20, 40);
            _triggersButtonBounds = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 170, _savePanelBounds.Width - 20, 40);
            int popupWidth = DecoColumns * (DecoItemSize + 10) + 40;
            int popupHeight = DecoVisibleRows * (DecoItemSize + 10) + 80;
            _decorationPopupBounds = new Rectangle(
                (GameSession.GetInstance().ScreenWidth - popupWidth) / 2,
                (GameSession.GetInstance().ScreenHeight - popupHeight) / 2,
                popupWidth,
                popupHeight);

            // Trigger editor / pick modes own the input while open
            if (_triggerPanel.IsOpen)
            {
                // Escape first closes any overlay inside the trigger panel (CancelOverlay reports
                // whether it did) and only closes the panel itself when there was none.
                if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape)) { if (!_triggerPanel.CancelOverlay()) _triggerPanel.Close(); return; }
                _triggerPanel.HandleInput(mouse, GameSession.GetInstance().PreviousMouse, keyboard, prevKeyboard, _customItems);
                return;
            }
            // In pick mode the camera still works so the user can reach the target, but hotkeys,
            // tool buttons and painting are skipped.
            if (_pickUnitTrigger != null || _pickTileTrigger != null)
            {
                if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape))
                {
                    // Escape abandons the pick and reopens the trigger that asked for it, with its
                    // condition or action unchanged.
                    MapTriggerData back = _pickUnitTrigger ?? _pickTileTrigger;
                    _pickUnitTrigger = null; _pickUnitCondition = null; _pickTileTrigger = null; _pickTileAction = null;
                    _triggerPanel.OpenTrigger(_triggers, back);
                    return;
                }
                HandleCameraControls(mouse, keyboard, deltaTime);
                // A pending unit pick takes precedence over a tile pick when both are set.
                if (_pickUnitTrigger != null) HandleUnitPickClick(mouse); else HandleTilePickClick(mouse);
                _camera?.RefreshTransform();
                return;
            }

            // Popups take priority
            if (_showDecorationPopup)
            {
                // Only the first open popup is handled, checked in decoration, tower, monster
                // order, and nothing below it runs that frame.
                HandleDecorationPopup(mouse, keyboard, prevKeyboard);
                return;
            }
            if (_showTowerPopup)
            {
                HandleTowerPopup(mouse, keyboard, prevKeyboard);
                return;
            }
            if (_showMonsterPopup)
            {
                HandleMonsterPopup(mouse, keyboard, prevKeyboard);
                return;
            }

            // An open tower settings panel owns mouse clicks on the page
            if (_towerPanel.HandleInput(mouse, GameSession.GetInstance().PreviousMouse, keyboard, prevKeyboard, _customItems)) return;
            // Each panel's HandleInput returns true when it consumed the input; the first one that
            // does ends this frame's processing.
            if (_monsterPanel.HandleInput(mouse, GameSession.GetInstance().PreviousMouse, keyboard, prevKeyboard, _customItems)) return;
            if (_heroPanel.HandleInput(mouse, GameSession.GetInstance().PreviousMouse, keyboard, prevKeyboard, _customItems)) return;

            // Handle keyboard shortcuts
            HandleKeyboardInput(keyboard, prevKeyboard);

            // Handle map name typing
            if (_isTypingMapName)
            {
                // HandleKeyboardInput ran just above but returns at once while typing, so letter
                // keys reach only the name field and WASD does not move the camera.
                HandleMapNameInput(keyboard, prevKeyboard);
                return;
            }

            // Camera controls
            HandleCameraControls(mouse, keyboard, deltaTime);

            // Tool selection
            HandleToolSelection(mouse);

            // Map editing
            HandleMapEditing(mouse);

            // Applies this frame's zoom and position changes to the transform Draw will use.
            _camera?.RefreshTransform();
        }

        /// <summary>
        /// Handle decoration popup interactions — clicking an item selects it and switches to the decoration-place tool;
        /// scrolling scrolls the grid; clicking the X (or pressing Escape) closes the popup.
        /// </summary>
        private void HandleDecorationPopup(MouseState mouse, KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            // Escape counts only on its press edge, so holding it down does not close a popup
            // again on later frames.
            if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape))
            {
                _showDecorationPopup = false;
                return;
            }

            // Wheel movement since the last frame; it scrolls the list only while the cursor is
            // over the popup.
            int scroll = mouse.ScrollWheelValue - GameSession.GetInstance().PreviousMouse.ScrollWheelValue;
            if (scroll != 0 && _decorationPopupBounds.Contains(mouse.Position))
            {
                // One row per 120 units of wheel delta, with wheel-up moving toward the first row.
                // If all 40 decoration entries load there are ceil(40 / 6) = 7 rows and at most 7
                // − 4 = 3 rows of offset, so the clamp keeps the offset in 0..3; a delta under 120
                // rounds to no movement.
                int totalRows = (int)Math.Ceiling(_availableDecorations.Count / (float)DecoColumns);
                int maxOffset = Math.Max(0, totalRows - DecoVisibleRows);
                _decorationScrollOffset = MathHelper.Clamp(_decorationScrollOffset - scroll / 120, 0, maxOffset);
            }

            if (mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
            {
                Rectangle closeBtn = new Rectangle(_decorationPopupBounds.Right - 40, _decorationPopupBounds.Y + 10, 30, 30);
                if (closeBtn.Contains(mouse.Position))
                {
                    _showDecorationPopup = false;
                    return;
                }

                int startY = _decorationPopupBounds.Y + 50;
                int startX = _decorationPopupBounds.X + 20;
                for (int i = 0; i < _availableDecorations.Count; i++)
                {
                    // Item i sits at row i / 6 minus the scroll offset and column i % 6, and only
                    // rows 0 to 3 are on screen. For i = 25 at offset 2 that is row 2, column 1,
                    // so its rectangle starts 90 px right of and 180 px below the grid origin.
                    int row = i / DecoColumns - _decorationScrollOffset;
                    int col = i % DecoColumns;
                    if (row < 0 || row >= DecoVisibleRows) continue;

                    Rectangle itemRect = new Rectangle(startX + col * (DecoItemSize + 10), startY + row * (DecoItemSize + 10), DecoItemSize, DecoItemSize);
                    if (itemRect.Contains(mouse.Position))
                    {
                        // Choosing an item also switches to the decoration tool, so the next map
                        // click places it.
                        _selectedDecoration = _availableDecorations[i].Key;
                        _showDecorationPopup = false;
                        _currentTool = EditorTool.PlaceDecoration;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Same scroll and hit-test rules as the decoration popup, using the shared popup rectangle
        /// with its own scroll offset; a chosen entry stores the enum type id and switches to the
        /// monster tool.
        /// </summary>
        private void HandleMonsterPopup(MouseState mouse, KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape)) { _showMonsterPopup = false; return; }

            int scroll = mouse.ScrollWheelValue - GameSession.GetInstance().PreviousMouse.ScrollWheelValue;
            if (scroll != 0 && _decorationPopupBounds.Contains(mouse.Position))
            {
                int totalRows = (int)Math.Ceiling(_availableMonsters.Count / (float)DecoColumns);
                int maxOffset = Math.Max(0, totalRows - DecoVisibleRows);
                _monsterScrollOffset = MathHelper.Clamp(_monsterScrollOffset - scroll / 120, 0, maxOffset);
            }

            if (mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
            {
                Rectangle closeBtn = new Rectangle(_decorationPopupBounds.Right - 40, _decorationPopupBounds.Y + 10, 30, 30);
                if (closeBtn.Contains(mouse.Position)) { _showMonsterPopup = false; return; }

                int startY = _decorationPopupBounds.Y + 50;
                int startX = _decorationPopupBounds.X + 20;
                for (int i = 0; i < _availableMonsters.Count; i++)
                {
                    int row = i / DecoColumns - _monsterScrollOffset;
                    int col = i % DecoColumns;
                    if (row < 0 || row >= DecoVisibleRows) continue;
                    Rectangle itemRect = new Rectangle(startX + col * (DecoItemSize + 10), startY + row * (DecoItemSize + 10), DecoItemSize, DecoItemSize);
                    if (itemRect.Contains(mouse.Position))
                    {
                        _selectedMonsterType = _availableMonsters[i].TypeId;
                        _showMonsterPopup = false;
                        _currentTool = EditorTool.PlaceMonster;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the decoration popup; the stored key is the tower's display name, which becomes
        /// PlacedTowerData.Type on placement.
        /// </summary>
        private void HandleTowerPopup(MouseState mouse, KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape))
            {
                _showTowerPopup = false;
                return;
            }

            int scroll = mouse.ScrollWheelValue - GameSession.GetInstance().PreviousMouse.ScrollWheelValue;
            if (scroll != 0 && _decorationPopupBounds.Contains(mouse.Position))
            {
                int totalRows = (int)Math.Ceiling(_availableTowers.Count / (float)DecoColumns);
                int maxOffset = Math.Max(0, totalRows - DecoVisibleRows);
                _towerScrollOffset = MathHelper.Clamp(_towerScrollOffset - scroll / 120, 0, maxOffset);
            }

            if (mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
            {
                Rectangle closeBtn = new Rectangle(_decorationPopupBounds.Right - 40, _decorationPopupBounds.Y + 10, 30, 30);
                if (closeBtn.Contains(mouse.Position))
                {
                    _showTowerPopup = false;
                    return;
                }

                int startY = _decorationPopupBounds.Y + 50;
                int startX = _decorationPopupBounds.X + 20;
                for (int i = 0; i < _availableTowers.Count; i++)
                {
                    int row = i / DecoColumns - _towerScrollOffset;
                    int col = i % DecoColumns;
                    if (row < 0 || row >= DecoVisibleRows) continue;

                    Rectangle itemRect = new Rectangle(startX + col * (DecoItemSize + 10), startY + row * (DecoItemSize + 10), DecoItemSize, DecoItemSize);
                    if (itemRect.Contains(mouse.Position))
                    {
                        _selectedTowerType = _availableTowers[i].Key;
                        _showTowerPopup = false;
                        _currentTool = EditorTool.PlaceTower;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Every hotkey acts on its press edge by comparing with the previous keyboard state. The
        /// checks run in sequence without else, so when several tool keys go down on the same frame
        /// the one tested last wins: 1 and E together leave the eraser selected. Keys 5, 6 and 8
        /// also open their picker popup.
        /// </summary>
        private void HandleKeyboardInput(KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            // Only handle when not typing
            if (_isTypingMapName) return;

            // Number keys for tools
            if (keyboard.IsKeyDown(Keys.D1) && !prevKeyboard.IsKeyDown(Keys.D1))
                _currentTool = EditorTool.PlaceWall;
            if (keyboard.IsKeyDown(Keys.D2) && !prevKeyboard.IsKeyDown(Keys.D2))
                _currentTool = EditorTool.PlaceWalkable;
            if (keyboard.IsKeyDown(Keys.D3) && !prevKeyboard.IsKeyDown(Keys.D3))
                _currentTool = EditorTool.PlacePlayerSpawn;
            if (keyboard.IsKeyDown(Keys.D4) && !prevKeyboard.IsKeyDown(Keys.D4))
                _currentTool = EditorTool.PlaceMobSpawner;
            if (keyboard.IsKeyDown(Keys.D5) && !prevKeyboard.IsKeyDown(Keys.D5))
            {
                _currentTool = EditorTool.PlaceDecoration;
                _showDecorationPopup = true;
            }
            if (keyboard.IsKeyDown(Keys.D6) && !prevKeyboard.IsKeyDown(Keys.D6))
            {
                _currentTool = EditorTool.PlaceTower;
                _showTowerPopup = true;
            }
            if (keyboard.IsKeyDown(Keys.D7) && !prevKeyboard.IsKeyDown(Keys.D7)) _currentTool = EditorTool.SelectTower;
            if (keyboard.IsKeyDown(Keys.C) && !prevKeyboard.IsKeyDown(Keys.C)) _currentTool = EditorTool.SelectTower;
            // T opens the trigger list; once the panel reports itself open, Update hands it all
            // input.
            if (keyboard.IsKeyDown(Keys.T) && !prevKeyboard.IsKeyDown(Keys.T)) _triggerPanel.OpenList(_triggers);
            if (keyboard.IsKeyDown(Keys.D8) && !prevKeyboard.IsKeyDown(Keys.D8)) { _currentTool = EditorTool.PlaceMonster; _showMonsterPopup = true; }
            if (keyboard.IsKeyDown(Keys.D9) && !prevKeyboard.IsKeyDown(Keys.D9)) _currentTool = EditorTool.PlaceHero;
            if (keyboard.IsKeyDown(Keys.D0) && !prevKeyboard.IsKeyDown(Keys.D0)) _currentTool = EditorTool.PlaceLava;
            if (keyboard.IsKeyDown(Keys.B) && !prevKeyboard.IsKeyDown(Keys.B))
            {
                // IndexOf returns -1 for a style not in the list, and (-1 + 1 + 4) % 4 = 0 sends
                // it to "Lava"; "Desert" at index 2 advances to index 3, "Water", and "Water"
                // wraps back to "Lava".
                int li = System.Array.IndexOf(LavaStyles, _lavaStyle);
                _lavaStyle = LavaStyles[(li + 1 + LavaStyles.Length) % LavaStyles.Length];
            }
            if (keyboard.IsKeyDown(Keys.E) && !prevKeyboard.IsKeyDown(Keys.E))
                _currentTool = EditorTool.Eraser;
            if (keyboard.IsKeyDown(Keys.Q) && !prevKeyboard.IsKeyDown(Keys.Q)) _currentTool = EditorTool.PlaceQuarterWall;

            // View toggle: iso (world units = world pixels) vs flat grid (units = tiles)
            if (keyboard.IsKeyDown(Keys.V) && !prevKeyboard.IsKeyDown(Keys.V))
            {
                // The camera position is converted between the two coordinate spaces before the
                // flag flips, so the same part of the map stays centred.
                if (_isoView)
                    _camera.Position = IsoGrid.ScreenToWorld(_camera.Position.X, _camera.Position.Y);
                else
                    _camera.Position = IsoGrid.WorldToScreen(_camera.Position.X, _camera.Position.Y);
                _isoView = !_isoView;
            }

            // Escape to exit
            if (keyboard.IsKeyDown(Keys.Escape) && !prevKeyboard.IsKeyDown(Keys.Escape))
            {
                // Escape leaves the editor only when no popup, panel, pick mode or name typing
                // consumed it earlier in Update; Hide runs before the session is told to exit.
                Hide();
                GameSession.GetInstance().ExitMapEditor();
            }

            // Ctrl+S to save
            if (keyboard.IsKeyDown(Keys.LeftControl) || keyboard.IsKeyDown(Keys.RightControl))
            {
                // Saves on the S press edge; HandleCameraControls skips the S pan while Ctrl is
                // held, so saving does not also scroll the view.
                if (keyboard.IsKeyDown(Keys.S) && !prevKeyboard.IsKeyDown(Keys.S))
                {
                    SaveCurrentMap();
                }
            }

            // Spawn point cycling with TAB
            if (keyboard.IsKeyDown(Keys.Tab) && !prevKeyboard.IsKeyDown(Keys.Tab))
            {
                // Slots 0 to 3 in turn; the tool panel labels 0 as single player and 1 to 3 as
                // multiplayer slots.
                _currentSpawnIndex = (_currentSpawnIndex + 1) % 4;
            }
        }

        /// <summary>
        /// Handle map name text input
        /// </summary>
        private void HandleMapNameInput(KeyboardState keyboard, KeyboardState prevKeyboard)
        {
            // Each key newly pressed this frame is handled once, in the order GetPressedKeys
            // returns them. Enter or Escape ends typing and drops the rest of that frame's keys.
            // Backspace works at any length, other characters are appended only while the name is
            // under 30 characters, and keys KeyToChar cannot map, such as Shift itself, add
            // nothing.
            Keys[] keys = keyboard.GetPressedKeys();
            bool shift = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);

            foreach (Keys key in keys)
            {
                if (!prevKeyboard.IsKeyDown(key))
                {
                    if (key == Keys.Enter || key == Keys.Escape)
                    {
                        _isTypingMapName = false;
                        return;
                    }

                    if (key == Keys.Back && _mapNameInput.Length > 0)
                    {
                        _mapNameInput = _mapNameInput.Substring(0, _mapNameInput.Length - 1);
                    }
                    else if (key == Keys.Space && _mapNameInput.Length < 30)
                    {
                        _mapNameInput += " ";
                    }
                    else if (_mapNameInput.Length < 30)
                    {
                        string c = KeyToChar(key, shift);
                        if (!string.IsNullOrEmpty(c))
                            _mapNameInput += c;
                    }
                }
            }
        }

        private string KeyToChar(Keys key, bool shift)
        {
            if (key >= Keys.A && key <= Keys.Z)
            {
                // Letters map by their offset from Keys.A, so Keys.C gives 'A' + 2 = 'C',
                // lower-cased unless Shift is held.
                char baseChar = (char)('A' + (key - Keys.A));
                return shift ? baseChar.ToString() : baseChar.ToString().ToLower();
            }

            if (key >= Keys.D0 && key <= Keys.D9)
            {
                // Top-row digits map the same way from Keys.D0 and ignore Shift; any key not
                // handled here returns an empty string and is skipped by the caller.
                return ((char)('0' + (key - Keys.D0))).ToString();
            }

            // Some punctuation
            if (key == Keys.OemMinus)
                return shift ? "_" : "-";

            return "";
        }

        private void HandleCameraControls(MouseState mouse, KeyboardState keyboard, float deltaTime)
        {
            // Zoom with scroll wheel
            int scrollDelta = mouse.ScrollWheelValue - GameSession.GetInstance().PreviousMouse.ScrollWheelValue;
            if (scrollDelta != 0)
            {
                // Any wheel movement zooms by a fixed 0.05 step, however far the wheel turned, and
                // the result is clamped to 0.1..2.
                float zoomDelta = scrollDelta > 0 ? 0.05f : -0.05f;
                _camera.Zoom = MathHelper.Clamp(_camera.Zoom + zoomDelta, 0.1f, 2f);
            }

            // Pan with middle or right mouse button
            if (mouse.MiddleButton == ButtonState.Pressed || mouse.RightButton == ButtonState.Pressed)
            {
                // The drag anchors on the first held frame; afterwards the camera sits at its
                // anchor minus the mouse travel divided by zoom, so the map follows the cursor. At
                // zoom 0.5 a 100 px drag to the right moves the camera 200 world units left.
                if (!_isPanning)
                {
                    _isPanning = true;
                    _panStartPos = new Vector2(mouse.X, mouse.Y);
                    _cameraStartPos = _camera.Position;
                }
                else
                {
                    Vector2 delta = new Vector2(mouse.X, mouse.Y) - _panStartPos;
                    _camera.Position = _cameraStartPos - delta / _camera.Zoom;
                }
            }
            else
            {
                _isPanning = false;
            }

            // Pan with WASD
            float panSpeed = 800f * deltaTime / _camera.Zoom;
            // Keyboard pan speed is 800 screen pixels per second turned into world units; at zoom
            // 0.3 and a 1/60 s frame that is 800 × 0.0167 / 0.3 ≈ 44 world units per frame.
            if (keyboard.IsKeyDown(Keys.W))
                _camera.Position = _camera.Position + new Vector2(0, -panSpeed);
            if (keyboard.IsKeyDown(Keys.S) && !keyboard.IsKeyDown(Keys.LeftControl) && !keyboard.IsKeyDown(Keys.RightControl))
                _camera.Position = _camera.Position + new Vector2(0, panSpeed);
            if (keyboard.IsKeyDown(Keys.A))
                _camera.Position = _camera.Position + new Vector2(-panSpeed, 0);
            if (keyboard.IsKeyDown(Keys.D))
                _camera.Position = _camera.Position + new Vector2(panSpeed, 0);
        }

        /// <summary>
        /// Handles only the frame the left button goes down. Tool buttons are checked first, and
        /// choosing the decoration, tower or monster tool also opens its popup; then Save, Preview,
        /// Triggers and finally the name field, which starts typing. Update still calls
        /// HandleMapEditing afterwards, which ignores these clicks because they lie inside the tool
        /// or save panel.
        /// </summary>
        private void HandleToolSelection(MouseState mouse)
        {
            if (mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
            {
                foreach (var btn in _toolButtons)
                {
                    if (btn.Bounds.Contains(mouse.Position))
                    {
                        _currentTool = btn.Tool;
                        if (btn.Tool == EditorTool.PlaceDecoration) _showDecorationPopup = true;
                        if (btn.Tool == EditorTool.PlaceTower) _showTowerPopup = true;
                        if (btn.Tool == EditorTool.PlaceMonster) _showMonsterPopup = true;
                        return;
                    }
                }

                // The Save rectangle is built here and in DrawSavePanel with the same offsets; the
                // two must stay equal for the visible button to respond.
                Rectangle saveBtn = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 70, _savePanelBounds.Width - 20, 40);
                if (saveBtn.Contains(mouse.Position))
                {
                    SaveCurrentMap();
                    return;
                }
                if (_previewButtonBounds.Contains(mouse.Position))
                {
                    PreviewMap();
                    return;
                }
                if (_triggersButtonBounds.Contains(mouse.Position))
                {
                    _triggerPanel.OpenList(_triggers);
                    return;
                }

                Rectangle mapNameField = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 30, _savePanelBounds.Width - 20, 30);
                if (mapNameField.Contains(mouse.Position))
                {
                    _isTypingMapName = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Play the map the user just built (runs a preview game, then returns here on death/exit).
        /// </summary>
        private void PreviewMap()
        {
            // Saving first means the test run uses the current edits; the same map object goes to
            // the custom-map menu with preview mode on.
            SaveCurrentMap();
            GameSession.GetInstance().ShowCustomMapMenu(_currentMap, true);
        }

        /// <summary>
        /// Called when the (test-play) run ends — bring the editor back.
        /// </summary>
        public void ResumeFromPreview()
        {
            // Reopens after a test run with every popup closed; the backdrop is reloaded only when
            // a TMX path is set and no renderer exists.
            IsActive = true;
            _showDecorationPopup = false;
            _showTowerPopup = false;
            _showMonsterPopup = false;
            if (!string.IsNullOrWhiteSpace(_tmxPath) && _tmxRenderer == null) TryLoadTmxBackdrop(_tmxPath);
        }

        /// <summary>Mouse position → grid tile (+ world pos for sub-quadrants). False if off-grid.</summary>
        private bool TryGetMouseTile(MouseState mouse, out int tileX, out int tileY, out Vector2 worldPos)
        {
            // The screen point goes through the camera first. In iso view the tile comes from
            // IsoGrid.WorldToTile on that point and worldPos from IsoGrid.ScreenToWorld; in flat
            // view the point is already in tile-size units, so (650, 1210) with 300-unit tiles is
            // tile (2, 4). Off-grid positions return false with the out values still set.
            Vector2 p = _camera.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
            if (_isoView)
            {
                worldPos = IsoGrid.ScreenToWorld(p.X, p.Y);
                Point gp = IsoGrid.WorldToTile(p.X, p.Y); tileX = gp.X; tileY = gp.Y;
            }
            else
            {
                worldPos = p;
                tileX = (int)(worldPos.X / _tileSize);
                tileY = (int)(worldPos.Y / _tileSize);
            }
            return tileX >= 0 && tileY >= 0 && tileX < _gridWidth && tileY < _gridHeight;
        }

        /// <summary>Pick-unit mode: clicking a tower/monster/hero tile assigns its id to the pending condition.</summary>
        private void HandleUnitPickClick(MouseState mouse)
        {
            // Acts on the press edge only and ignores clicks over the tool or save panel. A tile
            // without a unit leaves pick mode on, so the user can try again or press Escape.
            if (mouse.LeftButton != ButtonState.Pressed || GameSession.GetInstance().PreviousMouse.LeftButton != ButtonState.Released) return;
            if (_toolPanelBounds.Contains(mouse.Position) || _savePanelBounds.Contains(mouse.Position)) return;
            if (!TryGetMouseTile(mouse, out int tileX, out int tileY, out _)) return;
            int id = UnitIdAtTile(tileX, tileY);
            if (id <= 0) return;
            MapTriggerData trig = _pickUnitTrigger;
            // A pending condition receives the id; without one the pick sets the trigger's own
            // event unit.
            if (_pickUnitCondition != null) _pickUnitCondition.UnitId = id; else trig.EventUnitId = id;
            _pickUnitTrigger = null; _pickUnitCondition = null;
            _triggerPanel.OpenTrigger(_triggers, trig);
        }

        /// <summary>Pick-tile mode: clicking a grid tile assigns its coordinates to the pending action.</summary>
        private void HandleTilePickClick(MouseState mouse)
        {
            // Same gating as the unit pick, but any tile inside the grid is accepted whether or
            // not something stands on it.
            if (mouse.LeftButton != ButtonState.Pressed || GameSession.GetInstance().PreviousMouse.LeftButton != ButtonState.Released) return;
            if (_toolPanelBounds.Contains(mouse.Position) || _savePanelBounds.Contains(mouse.Position)) return;
            if (!TryGetMouseTile(mouse, out int tileX, out int tileY, out _)) return;
            MapTriggerData trig = _pickTileTrigger;
            if (_pickTileAction != null) { _pickTileAction.TileX = tileX; _pickTileAction.TileY = tileY; }
            else { trig.EventTileX = tileX; trig.EventTileY = tileY; }
            _pickTileTrigger = null; _pickTileAction = null;
            _triggerPanel.OpenTrigger(_triggers, trig);
        }

        /// <summary>
        /// Runs on every frame the left button is held. Wall, path, lava and eraser act on each of
        /// those frames, so dragging paints a stroke; the other tools also require the button to
        /// have been up last frame and so act once per click.
        /// </summary>
        private void HandleMapEditing(MouseState mouse)
        {
            // Skip if clicking on UI
            if (_toolPanelBounds.Contains(mouse.Position) || _savePanelBounds.Contains(mouse.Position))
                return;

            // Left click - place/select
            if (mouse.LeftButton != ButtonState.Pressed) return;
            // Positions off the grid are ignored, so a drag that leaves the map edge paints
            // nothing out there.
            if (!TryGetMouseTile(mouse, out int tileX, out int tileY, out Vector2 worldPos)) return;
            Point tile = new Point(tileX, tileY);

            switch (_currentTool)
            {
                // Wall and path painting change only the grid; units, decorations and spawns on
                // the tile stay where they are.
                case EditorTool.PlaceWall:
                    _grid[tileX, tileY] = 1;
                    break;

                case EditorTool.PlaceWalkable:
                    _grid[tileX, tileY] = 0;
                    break;

                case EditorTool.PlacePlayerSpawn:
                    // Single left click only - no drag
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
                    {
                        _grid[tileX, tileY] = 0;
                        // Unset slots up to the chosen index are filled with (-1, -1) so every
                        // index keeps its slot: with an empty list and index 2, three placeholders
                        // are added and slot 2 then receives the tile. The drawing code skips
                        // placeholders, and the tile is made walkable.
                        while (_playerSpawns.Count <= _currentSpawnIndex)
                            _playerSpawns.Add(new Point(-1, -1));
                        _playerSpawns[_currentSpawnIndex] = tile;
                    }
                    break;

                case EditorTool.PlaceMobSpawner:
                    // Single left click only - no drag
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
                    {
                        // The spawner tile is made walkable and added only once; clicking it again
                        // changes nothing.
                        _grid[tileX, tileY] = 0;
                        if (!_mobSpawners.Contains(tile))
                            _mobSpawners.Add(tile);
                    }
                    break;

                case EditorTool.PlaceDecoration:
                    // Check if already has decoration here
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released && _selectedDecoration != null)
                    {
                        // Remove existing decoration
                        _decorations.RemoveAll(d => d.TileX == tileX && d.TileY == tileY);

                        // Add new decoration
                        bool isWalkable = _grid[tileX, tileY] == 0;
                        // At most one decoration per tile. IsOnWalkable records the tile's state
                        // at placement only, so repainting the tile later does not change its W/X
                        // tag.
                        _decorations.Add(new MapDecoration
                        {
                            TileX = tileX,
                            TileY = tileY,
                            TextureKey = _selectedDecoration,
                            Scale = 1.0f,
                            IsOnWalkable = isWalkable
                        });
                    }
                    break;

                case EditorTool.PlaceTower:
                    // Click (not drag) places a tower of the selected type on the tile
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released && _selectedTowerType != null)
                    {
                        // A new tower makes the tile walkable, replaces any tower already there,
                        // takes the next unit id and opens its settings panel at once.
                        _grid[tileX, tileY] = 0;
                        _placedTowers.RemoveAll(t => t.TileX == tileX && t.TileY == tileY);
                        var newTower = new PlacedTowerData { Id = _nextUnitId++, TileX = tileX, TileY = tileY, Type = _selectedTowerType };
                        _placedTowers.Add(newTower);
                        _towerPanel.Open(newTower, _customItems);
                    }
                    break;

                case EditorTool.PlaceMonster:
                    // A new monster replaces any monster on the same tile, takes the next unit id,
                    // and opens the monster panel after the tower and hero panels are closed.
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released && _selectedMonsterType > 0)
                    {
                        _grid[tileX, tileY] = 0;
                        _placedMonsters.RemoveAll(m => m.TileX == tileX && m.TileY == tileY);
                        var newMonster = new PlacedMonsterData { Id = _nextUnitId++, TileX = tileX, TileY = tileY, TypeId = _selectedMonsterType };
                        _placedMonsters.Add(newMonster);
                        _towerPanel.Close(); _heroPanel.Close();
                        _monsterPanel.Open(newMonster);
                    }
                    break;

                case EditorTool.PlaceHero:
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
                    {
                        // Heroes need no type choice; the class and other settings are set
                        // afterwards in the hero panel opened here.
                        _grid[tileX, tileY] = 0;
                        _placedHeroes.RemoveAll(h => h.TileX == tileX && h.TileY == tileY);
                        var newHero = new PlacedHeroData { Id = _nextUnitId++, TileX = tileX, TileY = tileY };
                        _placedHeroes.Add(newHero);
                        _towerPanel.Close(); _monsterPanel.Close();
                        _heroPanel.Open(newHero, _customItems);
                    }
                    break;

                case EditorTool.PlaceLava:
                    _grid[tileX, tileY] = 1; // wall
                    // Lava makes the tile a wall with no quarter walls and removes towers,
                    // monsters and heroes on it; decorations and spawns stay. Painting runs every
                    // held frame, and re-adding a tile already in the set changes nothing.
                    if (_subGrid != null) _subGrid[tileX, tileY] = 0;
                    _lavaTiles.Add(tile);
                    _placedTowers.RemoveAll(t => t.TileX == tileX && t.TileY == tileY);
                    _placedMonsters.RemoveAll(m => m.TileX == tileX && m.TileY == tileY);
                    _placedHeroes.RemoveAll(h => h.TileX == tileX && h.TileY == tileY);
                    break;

                case EditorTool.SelectTower:
                    // Click (not drag) on a placed unit opens its settings panel (mutually exclusive)
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
                    {
                        // Lookup order decides which panel opens when units share a tile: tower,
                        // then monster, then hero. Clicking an empty tile just closes all panels.
                        PlacedTowerData t = _placedTowers.FirstOrDefault(pt => pt.TileX == tileX && pt.TileY == tileY);
                        PlacedMonsterData m = _placedMonsters.FirstOrDefault(pm => pm.TileX == tileX && pm.TileY == tileY);
                        PlacedHeroData h = _placedHeroes.FirstOrDefault(ph => ph.TileX == tileX && ph.TileY == tileY);
                        _towerPanel.Close(); _monsterPanel.Close(); _heroPanel.Close();
                        if (t != null) _towerPanel.Open(t, _customItems);
                        else if (m != null) _monsterPanel.Open(m);
                        else if (h != null) _heroPanel.Open(h, _customItems);
                    }
                    break;

                case EditorTool.Eraser:
                    // Erasing returns the tile to its new-map state: everything placed on it is
                    // removed, lava is cleared, the tile becomes a wall and its quarter walls
                    // reset. A unit panel closes only if its selected unit sat on this tile.
                    _playerSpawns.RemoveAll(p => p == tile);
                    _mobSpawners.Remove(tile);
                    _decorations.RemoveAll(d => d.TileX == tileX && d.TileY == tileY);
                    if (_placedTowers.RemoveAll(t => t.TileX == tileX && t.TileY == tileY) > 0) _towerPanel.CloseIfSelectedAt(tileX, tileY);
                    if (_placedMonsters.RemoveAll(m => m.TileX == tileX && m.TileY == tileY) > 0) _monsterPanel.CloseIfSelectedAt(tileX, tileY);
                    if (_placedHeroes.RemoveAll(h => h.TileX == tileX && h.TileY == tileY) > 0) _heroPanel.CloseIfSelectedAt(tileX, tileY);
                    _lavaTiles.Remove(tile);
                    _grid[tileX, tileY] = 1;
                    if (_subGrid != null) _subGrid[tileX, tileY] = 0;
                    break;

                case EditorTool.PlaceQuarterWall:
                    // Toggle a quarter wall in the clicked quadrant of the tile
                    if (GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
                    {
                        if (_grid[tileX, tileY] != 0) _grid[tileX, tileY] = 0; // quarter walls replace any whole wall
                        if (_subGrid == null) _subGrid = new byte[_gridWidth, _gridHeight];
                        // Sub-quadrant of the clicked tile: 1 = left-top, 2 = right-top, 4 = left-bottom, 8 = right-bottom (toggle)
                        bool right = worldPos.X - tileX * _tileSize >= _tileSize / 2f;
                        bool bottom = worldPos.Y - tileY * _tileSize >= _tileSize / 2f;
                        byte bit = right ? (bottom ? (byte)8 : (byte)2) : (bottom ? (byte)4 : (byte)1);
                        _subGrid[tileX, tileY] ^= bit;
                    }
                    break;
            }
        }

        /// <summary>
        /// Copies the editor state into _currentMap, writes it through MapEditorSaveLoad and
        /// reports the outcome as an on-screen message. Point lists become new PointData lists, but
        /// decorations, towers, items, monsters, heroes and triggers are assigned as the same list
        /// objects, so the map and the editor share them until the next Show.
        /// </summary>
        private void SaveCurrentMap()
        {
            // A blank or whitespace-only name is saved as "Untitled Map".
            _currentMap.Name = string.IsNullOrWhiteSpace(_mapNameInput) ? "Untitled Map" : _mapNameInput;
            _currentMap.Author = "Player";
            _currentMap.TmxPath = _tmxPath ?? "";
            _currentMap.SetGridFromArray(_grid);
            _currentMap.SetSubGridFromArray(_subGrid);
            _currentMap.PlayerSpawns = _playerSpawns.Select(p => new PointData(p)).ToList();
            _currentMap.MobSpawners = _mobSpawners.Select(p => new PointData(p)).ToList();
            _currentMap.Decorations = _decorations;
            _currentMap.Towers = _placedTowers;
            _currentMap.CustomItems = _customItems; // reusable gear crafted in the editor
            _currentMap.Monsters = _placedMonsters;
            _currentMap.Heroes = _placedHeroes;
            _currentMap.LavaTiles = _lavaTiles.Select(p => new PointData(p)).ToList();
            _currentMap.LavaStyle = _lavaStyle;
            _currentMap.Triggers = _triggers;

            bool saved = MapEditorSaveLoad.SaveMap(_currentMap);

            if (saved)
            {
                // Messages and MessageTimes are appended together so each text has its time entry
                // at the same index.
                GameSession.GetInstance().Messages.Add("[Map Editor] Map '" + _currentMap.Name + "' saved!");
                GameSession.GetInstance().MessageTimes.Add(0f);
            }
            else
            {
                GameSession.GetInstance().Messages.Add("[Map Editor] Failed to save map.");
                GameSession.GetInstance().MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Expects a SpriteBatch already begun by the caller, since it calls End first, and returns
        /// with its own UI batch still open for the caller to end. The first pass draws the map
        /// with the camera transform, the second draws panels and overlays with the UI scale
        /// matrix, and later draws appear on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!IsActive) return;

            // The hover tile comes from the scaled mouse each frame and feeds the tile and unit
            // highlights below.
            if (TryGetMouseTile(ScaledMouse.GetScaledState(), out int hoverX, out int hoverY, out _))
                _hoverTile = new Point(hoverX, hoverY);
            else
                _hoverTile = new Point(-1, -1);

            // Trigger references are collected afresh each frame so the "T" badges follow edits
            // made in the trigger panel.
            _triggerUnitIds.Clear();
            foreach (MapTriggerData trig in _triggers)
            {
                // Both the event unit and each condition's unit count; null condition entries are
                // skipped.
                if (trig.EventUnitId > 0) _triggerUnitIds.Add(trig.EventUnitId);
                if (trig.Conditions != null)
                    foreach (TriggerConditionData cond in trig.Conditions)
                        if (cond != null && cond.UnitId > 0) _triggerUnitIds.Add(cond.UnitId);
            }

            // First pass: world-space, drawn with the camera transform
            spriteBatch.End();
            // PointClamp gives nearest-pixel sampling without wrapping when sprites are scaled by
            // the camera.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, _camera.Transform);

            // Ground, spawns and decorations have separate iso and flat renderers; units are drawn
            // last in either view so they sit above decorations.
            if (_isoView) { DrawGridIso(spriteBatch); DrawSpawnsIso(spriteBatch); DrawDecorationsIso(spriteBatch); }
            else { DrawGrid(spriteBatch); DrawSpawns(spriteBatch); DrawDecorations(spriteBatch); }
            DrawPlacedTowers(spriteBatch);
            DrawPlacedMonsters(spriteBatch);
            DrawPlacedHeroes(spriteBatch);

            spriteBatch.End();

            // Second pass: UI
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetUiScaleMatrix());

            // UI layers from back to front: side panels, help text, pick banner, unit panels,
            // trigger panel, then any popup with its full-screen dimming, and the decoration
            // indicator last.
            DrawToolPanel(spriteBatch);
            DrawSavePanel(spriteBatch);
            DrawHelpText(spriteBatch);
            if (_pickUnitTrigger != null || _pickTileTrigger != null)
            {
                // The banner text is measured at 1.2 scale and centred across the screen with 16
                // px padding on each side.
                string banner = _pickUnitTrigger != null ? "Click a unit to attach the trigger  -  Esc cancels" : "Click a tile to set the coordinates  -  Esc cancels";
                Vector2 bs = _font.MeasureString(banner) * 1.2f;
                int screenW = GameSession.GetInstance().ScreenWidth;
                Rectangle banr = new Rectangle((int)((screenW - bs.X) / 2) - 16, 14, (int)bs.X + 32, (int)bs.Y + 14);
                spriteBatch.Draw(_pixel, banr, Color.Black * 0.8f);
                DrawBorder(spriteBatch, banr, Color.Gold, 2);
                spriteBatch.DrawString(_font, banner, new Vector2(banr.X + 16, banr.Y + 7), Color.Gold, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0);
            }
            _towerPanel.Draw(spriteBatch);
            _monsterPanel.Draw(spriteBatch);
            _heroPanel.Draw(spriteBatch);
            _triggerPanel.Draw(spriteBatch);

            if (_showDecorationPopup)
                DrawDecorationPopup(spriteBatch);
            if (_showTowerPopup)
                DrawTowerPopup(spriteBatch);
            if (_showMonsterPopup)
                DrawMonsterPopup(spriteBatch);

            // Overlay: show which decoration is currently selected
            if (_selectedDecoration != null && _currentTool == EditorTool.PlaceDecoration)
                DrawSelectedDecorationIndicator(spriteBatch);
        }

        /// <summary>Lava skin used for painted lava tiles in the editor.</summary>
        private Texture2D LavaTextureForStyle(ArtCatalog gt)
        {
            // Each style falls back through ?? to another texture when its own is null, ending at
            // the default lava tile; unknown styles take the default branch.
            switch (_lavaStyle)
            {
                case "Ice": return gt.GetTexture602() ?? gt.GetTile18();
                case "Desert": return gt.GetTexture67() ?? gt.GetTile18();
                case "Water": return gt.GetTile21() ?? gt.GetTexture602() ?? gt.GetTile18();
                default: return gt.GetTile18() ?? gt.GetTile06();
            }
        }
        private Color LavaColorForStyle()
        {
            // Fill colour for lava in flat view and for the style label in the tool panel; values
            // outside the three named styles get the default orange.
            switch (_lavaStyle) { case "Ice": return new Color(80, 160, 255); case "Desert": return new Color(170, 85, 255); case "Water": return new Color(60, 175, 185); default: return new Color(255, 110, 40); }
        }

        private void DrawPlacedMonsters(SpriteBatch spriteBatch)
        {
            foreach (PlacedMonsterData pm in _placedMonsters)
            {
                // Monsters whose type has no catalogue entry or no texture are skipped. Only the
                // first frame of the sprite sheet is drawn, taken from the top-left corner at the
                // entry's frame size.
                if (!_monsterEntryById.TryGetValue(pm.TypeId, out MonsterEntry entry) || entry.Texture == null) continue;
                Rectangle src = new Rectangle(0, 0, entry.FrameW, entry.FrameH);
                bool selected = _monsterPanel.Selected == pm;
                bool hover = UnitHoverActive() && _hoverTile.X == pm.TileX && _hoverTile.Y == pm.TileY;

                Rectangle dest;
                if (_isoView)
                {
                    Vector2 pos = IsoGrid.TileCenterToWorld(pm.TileX, pm.TileY);
                    int MonsSize = 204;
                    // The iso sprite is 204 px square with its bottom edge 60 px below the tile
                    // centre so it stands on the tile; in flat view it fills the cell minus 30 px
                    // on every side.
                    dest = new Rectangle((int)pos.X - MonsSize / 2, (int)pos.Y - MonsSize + 60, MonsSize, MonsSize);
                }
                else
                {
                    dest = new Rectangle(pm.TileX * _tileSize + 30, pm.TileY * _tileSize + 30, _tileSize - 60, _tileSize - 60);
                }
                spriteBatch.Draw(entry.Texture, dest, src, Color.White);
                if (selected) DrawBorder(spriteBatch, dest, Color.Gold, 4);
                else if (hover) DrawBorder(spriteBatch, dest, Color.White * 0.85f, 3);
                DrawTriggerBadge(spriteBatch, pm.Id, dest);
                // Any BossType other than "None" adds a [BOSS] tag and turns the label orange-red.
                string badge = entry.Name + (pm.BossType != "None" ? " [BOSS]" : "");
                Vector2 mb = _font.MeasureString(badge) * 1.2f;
                Vector2 mp = new Vector2(dest.Center.X - mb.X / 2, dest.Y - mb.Y - 4);
                spriteBatch.Draw(_pixel, new Rectangle((int)mp.X - 5, (int)mp.Y - 2, (int)mb.X + 10, (int)mb.Y + 4), Color.Black * 0.6f);
                spriteBatch.DrawString(_font, badge, mp, pm.BossType != "None" ? Color.OrangeRed : Color.Salmon, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0);
            }
        }

        private void DrawPlacedHeroes(SpriteBatch spriteBatch)
        {
            foreach (PlacedHeroData ph in _placedHeroes)
            {
                bool selected = _heroPanel.Selected == ph;
                bool hover = UnitHoverActive() && _hoverTile.X == ph.TileX && _hoverTile.Y == ph.TileY;
                // Enemy-owned heroes are tinted red and others green; the tint colours the border,
                // the label and the fill drawn when no class icon exists.
                Color tint = ph.EnemyOwned ? new Color(255, 90, 90) : new Color(90, 255, 130);

                Rectangle dest;
                if (_isoView)
                {
                    Vector2 pos = IsoGrid.TileCenterToWorld(ph.TileX, ph.TileY);
                    dest = new Rectangle((int)pos.X - 60, (int)pos.Y - 160, 120, 190);
                }
                else
                {
                    // The flat-view box is inset 60 px on the left and right and 40 px from the
                    // top, with height _tileSize − 80: 180 × 220 on 300-unit tiles.
                    dest = new Rectangle(ph.TileX * _tileSize + 60, ph.TileY * _tileSize + 40, _tileSize - 120, _tileSize - DecoItemSize);
                }
                // Hero class image above the tile + colored tile fallback when missing
                Texture2D heroTex = HeroEditorPanel.ClassIconFor(ph.HeroClass);
                if (heroTex != null)
                {
                    spriteBatch.Draw(_pixel, dest, Color.Black * 0.35f);
                    spriteBatch.Draw(heroTex, dest, Color.White);
                }
                else spriteBatch.Draw(_pixel, dest, tint * 0.45f);
                // Border width marks state: 4 px gold when selected, 3 px white on hover,
                // otherwise 2 px in the tint.
                DrawBorder(spriteBatch, dest, selected ? Color.Gold : (hover ? Color.White * 0.85f : tint), selected ? 4 : (hover ? 3 : 2));
                DrawTriggerBadge(spriteBatch, ph.Id, dest);
                // The level appears only above 1, giving a label such as "HERO <class> L3".
                string badge = "HERO " + ph.HeroClass + (ph.Level > 1 ? $" L{ph.Level}" : "");
                Vector2 hb = _font.MeasureString(badge) * 1.3f;
                Vector2 hp = new Vector2(dest.Center.X - hb.X / 2, dest.Y - hb.Y - 4);
                spriteBatch.Draw(_pixel, new Rectangle((int)hp.X - 5, (int)hp.Y - 2, (int)hb.X + 10, (int)hb.Y + 4), Color.Black * 0.6f);
                spriteBatch.DrawString(_font, badge, hp, tint, 0, Vector2.Zero, 1.3f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Draws a gold "T" in a 34 px box straddling the unit's top-right corner when any trigger
        /// refers to its id; units without an id or a reference get nothing.
        /// </summary>
        private void DrawTriggerBadge(SpriteBatch spriteBatch, int unitId, Rectangle dest)
        {
            if (unitId <= 0 || !_triggerUnitIds.Contains(unitId)) return;
            Rectangle br = new Rectangle(dest.Right - 14, dest.Y - 14, 34, 34);
            spriteBatch.Draw(_pixel, br, Color.Black * 0.75f);
            DrawBorder(spriteBatch, br, Color.Gold, 2);
            Vector2 s = _font.MeasureString("T") * 1.1f;
            spriteBatch.DrawString(_font, "T", new Vector2(br.Center.X - s.X / 2, br.Center.Y - s.Y / 2), Color.Gold, 0, Vector2.Zero, 1.1f, SpriteEffects.None, 0);
        }

        private void DrawPlacedTowers(SpriteBatch spriteBatch)
        {
            foreach (PlacedTowerData t in _placedTowers)
            {
                // Towers whose type has no texture in _towerTexByKey are skipped.
                if (!_towerTexByKey.TryGetValue(t.Type, out Texture2D texture) || texture == null) continue;
                bool selected = _towerPanel.Selected == t;
                bool hover = UnitHoverActive() && _hoverTile.X == t.TileX && _hoverTile.Y == t.TileY;
                Color tint = t.EnemyOwned ? new Color(255, 130, 130) : Color.White;

                Rectangle dest;
                if (_isoView)
                {
                    Vector2 worldPos = IsoGrid.TileCenterToWorld(t.TileX, t.TileY);
                    // Iso towers are scaled so the longer texture side becomes 240 px with the
                    // aspect ratio kept: a 120 × 240 texture draws at 120 × 240 and a 480 × 240
                    // one at 240 × 120. The bottom edge lands 79.2 px below the tile centre.
                    float towerScale = 240f / Math.Max(texture.Width, texture.Height);
                    float w = texture.Width * towerScale;
                    float h = texture.Height * towerScale;
                    dest = new Rectangle((int)(worldPos.X - w / 2f), (int)(worldPos.Y + 79.2f - h), (int)w, (int)h);
                }
                else
                {
                    dest = new Rectangle(t.TileX * _tileSize, t.TileY * _tileSize, _tileSize, _tileSize);
                }
                spriteBatch.Draw(texture, dest, tint);
                if (selected) DrawBorder(spriteBatch, dest, Color.Gold, 4);
                else if (hover) DrawBorder(spriteBatch, dest, Color.White * 0.85f, 3);
                DrawTriggerBadge(spriteBatch, t.Id, dest);

                // Name + tier above the tower (larger, reads from a distance)
                string name = (string.IsNullOrEmpty(t.CustomName) ? t.Type : t.CustomName) + (t.Tier > 1 ? $"  T{t.Tier}" : "");
                Vector2 nb = _font.MeasureString(name) * 1.4f;
                Vector2 np = new Vector2(dest.Center.X - nb.X / 2, dest.Y - nb.Y - 6);
                spriteBatch.Draw(_pixel, new Rectangle((int)np.X - 6, (int)np.Y - 3, (int)nb.X + 12, (int)nb.Y + 6), Color.Black * 0.6f);
                spriteBatch.DrawString(_font, name, np, t.EnemyOwned ? new Color(255, 140, 140) : Color.Gold, 0, Vector2.Zero, 1.4f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Monster picker popup — same shell as the decoration / tower popups.
        /// </summary>
        private void DrawMonsterPopup(SpriteBatch spriteBatch)
        {
            // Dims the whole screen, then draws the shared popup shell, a close button that turns
            // red on hover, and the monster grid with the same row and column maths as
            // HandleMonsterPopup, showing each sprite's first frame and the name under a hovered
            // item.
            spriteBatch.Draw(_pixel, new Rectangle(0, 0, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight), Color.Black * 0.7f);
            spriteBatch.Draw(_pixel, _decorationPopupBounds, _toolPanelBg);
            DrawBorder(spriteBatch, _decorationPopupBounds, _buttonColor, 3);
            string title = "Select Monster Type";
            Vector2 titleSize = _font.MeasureString(title);
            spriteBatch.DrawString(_font, title, new Vector2(_decorationPopupBounds.X + (_decorationPopupBounds.Width - titleSize.X) / 2, _decorationPopupBounds.Y + 15), Color.Gold);
            Rectangle closeBtn = new Rectangle(_decorationPopupBounds.Right - 40, _decorationPopupBounds.Y + 10, 30, 30);
            bool hCb = closeBtn.Contains(ScaledMouse.GetScaledState().Position);
            spriteBatch.Draw(_pixel, closeBtn, hCb ? Color.Red : Color.DarkRed);
            Vector2 xSize = _font.MeasureString("X");
            spriteBatch.DrawString(_font, "X", new Vector2(closeBtn.X + (30 - xSize.X) / 2, closeBtn.Y + (30 - xSize.Y) / 2), Color.White);
            int startY = _decorationPopupBounds.Y + 50;
            int startX = _decorationPopupBounds.X + 20;
            MouseState mouse = ScaledMouse.GetScaledState();
            for (int i = 0; i < _availableMonsters.Count; i++)
            {
                int row = i / DecoColumns - _monsterScrollOffset;
                int col = i % DecoColumns;
                if (row < 0 || row >= DecoVisibleRows) continue;
                MonsterEntry mon = _availableMonsters[i];
                Rectangle itemRect = new Rectangle(startX + col * (DecoItemSize + 10), startY + row * (DecoItemSize + 10), DecoItemSize, DecoItemSize);
                bool isSelected = _selectedMonsterType == mon.TypeId;
                bool isHovered = itemRect.Contains(mouse.Position);
                Color bg = isSelected ? _buttonColor : (isHovered ? _buttonHoverColor * 0.5f : new Color(40, 35, 55));
                spriteBatch.Draw(_pixel, itemRect, bg);
                DrawBorder(spriteBatch, itemRect, isSelected ? Color.Gold : (isHovered ? _buttonHoverColor : _buttonColor * 0.5f), isSelected ? 3 : 1);
                Rectangle inner = itemRect; inner.Inflate(-4, -4);
                spriteBatch.Draw(mon.Texture, inner, new Rectangle(0, 0, mon.FrameW, mon.FrameH), Color.White);
                if (isHovered)
                {
                    Vector2 nameSize = _font.MeasureString(mon.Name) * 0.8f;
                    spriteBatch.DrawString(_font, mon.Name, new Vector2(itemRect.Center.X - nameSize.X / 2, itemRect.Bottom + 2), Color.Gold, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Tower picker popup — mirrors the decoration popup shell.
        /// </summary>
        private void DrawTowerPopup(SpriteBatch spriteBatch)
        {
            // Same shell and grid maths as the monster popup; the whole tower texture is drawn and
            // the image is skipped when the texture is null.
            spriteBatch.Draw(_pixel, new Rectangle(0, 0, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight), Color.Black * 0.7f);
            spriteBatch.Draw(_pixel, _decorationPopupBounds, _toolPanelBg);
            DrawBorder(spriteBatch, _decorationPopupBounds, _buttonColor, 3);
            string title = "Select Tower Type";
            Vector2 titleSize = _font.MeasureString(title);
            spriteBatch.DrawString(_font, title, new Vector2(_decorationPopupBounds.X + (_decorationPopupBounds.Width - titleSize.X) / 2, _decorationPopupBounds.Y + 15), Color.Gold);
            Rectangle closeBtn = new Rectangle(_decorationPopupBounds.Right - 40, _decorationPopupBounds.Y + 10, 30, 30);
            bool hCb = closeBtn.Contains(ScaledMouse.GetScaledState().Position);
            spriteBatch.Draw(_pixel, closeBtn, hCb ? Color.Red : Color.DarkRed);
            Vector2 xSize = _font.MeasureString("X");
            spriteBatch.DrawString(_font, "X", new Vector2(closeBtn.X + (30 - xSize.X) / 2, closeBtn.Y + (30 - xSize.Y) / 2), Color.White);
            int startY = _decorationPopupBounds.Y + 50;
            int startX = _decorationPopupBounds.X + 20;
            MouseState mouse = ScaledMouse.GetScaledState();
            for (int i = 0; i < _availableTowers.Count; i++)
            {
                int row = i / DecoColumns - _towerScrollOffset;
                int col = i % DecoColumns;
                if (row < 0 || row >= DecoVisibleRows) continue;
                DecorationEntry tower = _availableTowers[i];
                Rectangle itemRect = new Rectangle(startX + col * (DecoItemSize + 10), startY + row * (DecoItemSize + 10), DecoItemSize, DecoItemSize);
                bool isSelected = _selectedTowerType == tower.Key;
                bool isHovered = itemRect.Contains(mouse.Position);
                Color bg = isSelected ? _buttonColor : (isHovered ? _buttonHoverColor * 0.5f : new Color(40, 35, 55));
                spriteBatch.Draw(_pixel, itemRect, bg);
                DrawBorder(spriteBatch, itemRect, isSelected ? Color.Gold : (isHovered ? _buttonHoverColor : _buttonColor * 0.5f), isSelected ? 3 : 1);
                if (tower.Texture != null)
                {
                    Rectangle inner = itemRect; inner.Inflate(-4, -4);
                    spriteBatch.Draw(tower.Texture, inner, Color.White);
                }
                if (isHovered)
                {
                    Vector2 nameSize = _font.MeasureString(tower.Name) * 0.8f;
                    spriteBatch.DrawString(_font, tower.Name, new Vector2(itemRect.Center.X - nameSize.X / 2, itemRect.Bottom + 2), Color.Gold, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// Draws only tiles inside the camera's visible bounds, clipped to the grid. Walls go first
        /// and walkable tiles second so walkable art overlaps wall tiles, followed by quarter-wall
        /// pips, the hover highlight and, when zoomed in, coordinate labels.
        /// </summary>
        private void DrawGridIso(SpriteBatch spriteBatch)
        {
            ArtCatalog gt = GameSession.GetInstance().textures;

            // Visible tile range from the camera (world-space grid)
            IsoGrid.GetTileBounds(_camera.GetVisibleBounds(), out int minX, out int minY, out int maxX, out int maxY);
            // The tile bounds from IsoGrid can fall outside the map, so the range is clamped to
            // 0..width − 1 and 0..height − 1 before _grid is indexed.
            int startX = Math.Max(0, minX), endX = Math.Min(_gridWidth - 1, maxX);
            int startY = Math.Max(0, minY), endY = Math.Min(_gridHeight - 1, maxY);

            // Wall color
            Color wallColor = new Color(38, 38, 38);

            // Pass 1 — wall floor layer (walls only)
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (_grid[x, y] == 0) continue;
                    if (_lavaTiles.Contains(new Point(x, y)))
                    {
                        // Solid lava wall — palette-matched texture (lava / ice / desert / water)
                        Texture2D lavaTex = LavaTextureForStyle(gt);
                        // A null lava texture leaves that wall tile undrawn.
                        if (lavaTex != null) IsoGrid.DrawTileDefault(spriteBatch, lavaTex, x, y, Color.White);
                    }
                    else
                    {
                        IsoGrid.DrawTile(spriteBatch, gt.GetTexture03(), x, y, wallColor);
                    }
                }
            }

            // Pass 2 — walkable tiles on top
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (_grid[x, y] != 0) continue;
                    // Walkable art is chosen by a hash of the tile coordinates, so a tile shows
                    // the same variant on every frame.
                    IsoGrid.DrawTileDefault(spriteBatch, gt.PickTileInGroupByHash(0, x, y), x, y, Color.White);
                }
            }

            // Pass 3 — sub-tile (quarter wall) markers: one dot per blocked quadrant, placed at the quadrant's screen position
            if (_subGrid != null)
            {
                Color qColor = new Color(220, 50, 50) * 0.75f;
                for (int x = startX; x <= endX; x++)
                    for (int y = startY; y <= endY; y++)
                    {
                        byte q = _subGrid[x, y];
                        if (q == 0) continue;
                        // Each pip sits at the centre of its quadrant, a quarter or three quarters
                        // across the tile in grid units, converted to iso screen space and drawn
                        // as a 44 × 28 box around that point.
                        void Pip(float fx, float fy)
                        {
                            Vector2 sp = IsoGrid.WorldToScreen((x + fx) * _tileSize, (y + fy) * _tileSize);
                            spriteBatch.Draw(_pixel, new Rectangle((int)sp.X - 22, (int)sp.Y - 14, 44, 28), qColor);
                        }
                        if ((q & 1) != 0) Pip(0.25f, 0.25f); // left-top
                        if ((q & 2) != 0) Pip(0.75f, 0.25f); // right-top
                        if ((q & 4) != 0) Pip(0.25f, 0.75f); // left-bottom
                        if ((q & 8) != 0) Pip(0.75f, 0.75f); // right-bottom
                    }
            }

            // The hover highlight redraws the tile's own walkable art tinted yellow.
            if (ShowTileHover() && _hoverTile.X >= 0) // world-space hover highlight matches the tile under the cursor
                IsoGrid.DrawTileDefault(spriteBatch, gt.PickTileInGroupByHash(0, _hoverTile.X, _hoverTile.Y), _hoverTile.X, _hoverTile.Y, Color.Yellow * 0.45f);

            if (_camera.Zoom >= 0.45f)
            {
                // Fade coordinate labels in as the player zooms
                float lf = Math.Min(0.4f, 0.15f + (_camera.Zoom - 0.45f) * 0.5f);
                // Label alpha starts at 0.15 at zoom 0.45, rises by 0.5 per unit of zoom and is
                // capped at 0.4, reached at zoom 0.95; zoom 0.65 gives 0.25.
                Color cl = Color.White * lf;
                for (int x = startX; x <= endX; x++)
                    for (int y = startY; y <= endY; y++)
                    {
                        string t = CoordLabel(x, y);
                        Vector2 sp = IsoGrid.TileCenterToWorld(x, y);
                        Vector2 sz = _font.MeasureString(t) * 1.1f;
                        // Labels sit 114 px above the tile centre, scaled 1.1 and centred
                        // horizontally.
                        spriteBatch.DrawString(_font, t, new Vector2(sp.X - sz.X / 2, sp.Y - 120f + 6), cl, 0, Vector2.Zero, 1.1f, SpriteEffects.None, 0);
                    }
            }
        }

        /// <summary>Tile hover highlight is shown for placement tools and in pick-a-tile mode.</summary>
        private bool ShowTileHover()
        {
            // True in tile-pick mode, or for any tool but the cursor while no unit pick is
            // pending; the cursor tool highlights units instead.
            return _pickTileTrigger != null || (_currentTool != EditorTool.SelectTower && _pickUnitTrigger == null);
        }

        /// <summary>Units highlight on hover when Select is active or a unit pick is pending.</summary>
        private bool UnitHoverActive()
        {
            // True for the cursor tool or a pending unit pick, the cases in which clicking a unit
            // does something.
            return _currentTool == EditorTool.SelectTower || _pickUnitTrigger != null;
        }

        private void DrawSpawnsIso(SpriteBatch spriteBatch)
        {
            ArtCatalog gt = GameSession.GetInstance().textures;

            // The spawner sprite is 190.8 px wide with its height from the texture's aspect ratio,
            // raised by three quarters of its height so it stands on the tile; the label is drawn
            // even when the texture is missing.
            foreach (Point spawner in _mobSpawners)
            {
                Vector2 pos = IsoGrid.TileCenterToWorld(spawner.X, spawner.Y);
                Texture2D mspTex = gt.GetTexture052();
                if (mspTex != null)
                {
                    float w = 190.8f;
                    float h = w * mspTex.Height / mspTex.Width;
                    spriteBatch.Draw(mspTex, new Rectangle((int)(pos.X - w / 2), (int)(pos.Y - h * 3f / 4f), (int)w, (int)h), Color.White);
                }
                spriteBatch.DrawString(_font, "MOB", pos + new Vector2(-30, -180), _mobSpawnerColor, 0, Vector2.Zero, 2.0f, SpriteEffects.None, 0);
            }

            for (int i = 0; i < _playerSpawns.Count; i++)
            {
                Point spawn = _playerSpawns[i];
                // Placeholder slots at (-1, -1) are skipped; slot 0 is green "SP" and the others
                // cyan "P1" to "P3".
                if (spawn.X < 0 || spawn.Y < 0) continue;
                Vector2 pos = IsoGrid.TileCenterToWorld(spawn.X, spawn.Y);
                Color color = i == 0 ? _playerSpawnColor : Color.Cyan;
                spriteBatch.Draw(_pixel, new Rectangle((int)pos.X - 60, (int)pos.Y - 40, 120, DecoItemSize), color * 0.55f);
                string label = i == 0 ? "SP" : $"P{i}";
                spriteBatch.DrawString(_font, label, pos + new Vector2(-24, -30), Color.White, 0, Vector2.Zero, 2.0f, SpriteEffects.None, 0);
            }
        }

        private void DrawDecorationsIso(SpriteBatch spriteBatch)
        {
            // Width is 233.2 px times the decoration's scale, height follows the texture's aspect
            // ratio, and the bottom edge sits 48 px below the tile centre; a W or X tag at the
            // top-left shows the recorded walkability.
            foreach (var deco in _decorations)
            {
                Texture2D texture = GetDecorationTexture(deco.TextureKey);
                if (texture == null) continue;
                Vector2 pos = IsoGrid.TileCenterToWorld(deco.TileX, deco.TileY);
                float pw = 233.2f * deco.Scale;
                float h = pw * texture.Height / texture.Width;
                Rectangle dest = new Rectangle((int)(pos.X - pw / 2), (int)(pos.Y + 48 - h), (int)pw, (int)h);
                spriteBatch.Draw(texture, dest, Color.White);
                Color bc = deco.IsOnWalkable ? Color.LimeGreen : Color.OrangeRed;
                string tagIso = deco.IsOnWalkable ? "W" : "X";
                Vector2 tPosIso = new Vector2(dest.X, dest.Y - 26);
                spriteBatch.Draw(_pixel, new Rectangle((int)tPosIso.X - 4, (int)tPosIso.Y - 2, 30, 28), Color.Black * 0.7f);
                spriteBatch.DrawString(_font, tagIso, tPosIso, bc, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Flat view: draws the TMX backdrop if any, then cell fills, quarter-wall quadrants and
        /// grid lines for the visible tiles only.
        /// </summary>
        private void DrawGrid(SpriteBatch spriteBatch)
        {
            // TMX backdrop: regular grid behind custom TMX terrain
            if (_tmxRenderer != null)
            {
                // The whole map area goes to the renderer before the grid, so the cell overlays
                // below are drawn over it.
                Rectangle mapArea = new Rectangle(0, 0, _gridWidth * _tileSize, _gridHeight * _tileSize);
                _tmxRenderer.DrawRegion(spriteBatch, mapArea, _tileSize, null);
            }

            // Calculate visible area
            Rectangle cameraBounds = _camera.GetVisibleBounds();
            // The visible range gets a one-tile margin: a left bound of 950 with 300-unit tiles
            // gives 950 / 300 − 1 = 2.
            int startX = Math.Max(0, cameraBounds.Left / _tileSize - 1);
            int endX = Math.Min(_gridWidth - 1, cameraBounds.Right / _tileSize + 1);
            int startY = Math.Max(0, cameraBounds.Top / _tileSize - 1);
            int endY = Math.Min(_gridHeight - 1, cameraBounds.Bottom / _tileSize + 1);

            // Draw grid tiles (custom map logic)
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    Rectangle cell = new Rectangle(x * _tileSize, y * _tileSize, _tileSize, _tileSize);

                    // With a backdrop, only walls get a translucent red overlay so the TMX art
                    // stays visible; without one, every cell is filled solid, lava walls in the
                    // style colour and other cells in the wall or walkable colour.
                    if (_tmxRenderer != null)
                    {
                        // TMX terrain shows through; mark walls with a translucent red tint
                        if (_grid[x, y] == 1)
                            spriteBatch.Draw(_pixel, cell, new Color(220, 50, 50) * 0.45f);
                    }
                    else
                    {
                        Color color = _grid[x, y] == 1 ? (_lavaTiles.Contains(new Point(x, y)) ? LavaColorForStyle() * 0.8f : _wallColor) : _walkableColor;
                        spriteBatch.Draw(_pixel, cell, color);
                    }

                    // Sub-tile (quarter wall) markers: one dot per blocked quadrant
                    if (_subGrid != null && _subGrid[x, y] != 0)
                    {
                        // Each set bit fills the matching half-by-half quadrant of the cell, 150 ×
                        // 150 on 300-unit tiles.
                        int half = _tileSize / 2;
                        Color qColor = new Color(220, 50, 50) * 0.55f;
                        if ((_subGrid[x, y] & 1) != 0) spriteBatch.Draw(_pixel, new Rectangle(cell.X, cell.Y, half, half), qColor);
                        if ((_subGrid[x, y] & 2) != 0) spriteBatch.Draw(_pixel, new Rectangle(cell.X + half, cell.Y, half, half), qColor);
                        if ((_subGrid[x, y] & 4) != 0) spriteBatch.Draw(_pixel, new Rectangle(cell.X, cell.Y + half, half, half), qColor);
                        if ((_subGrid[x, y] & 8) != 0) spriteBatch.Draw(_pixel, new Rectangle(cell.X + half, cell.Y + half, half, half), qColor);
                    }

                    // Draw grid line
                    spriteBatch.Draw(_pixel, new Rectangle(cell.X, cell.Y, cell.Width, 2), _gridLineColor);
                    // Only the top and left edges of each cell are drawn, 2 px wide, with
                    // neighbouring cells supplying the rest; the far right and bottom edges of the
                    // drawn range get no line.
                    spriteBatch.Draw(_pixel, new Rectangle(cell.X, cell.Y, 2, cell.Height), _gridLineColor);
                }
            }
        }

        /// <summary>
        /// Flat view: spawners are red squares inset 20 px and player spawns squares inset 30 px,
        /// with labels placed by fixed offsets rather than measured.
        /// </summary>
        private void DrawSpawns(SpriteBatch spriteBatch)
        {
            // Mob spawners
            foreach (var spawner in _mobSpawners)
            {
                Rectangle spawnRect = new Rectangle(spawner.X * _tileSize + 20, spawner.Y * _tileSize + 20, _tileSize - 40, _tileSize - 40);
                spriteBatch.Draw(_pixel, spawnRect, _mobSpawnerColor * 0.7f);

                Vector2 center = new Vector2(spawner.X * _tileSize + _tileSize / 2 - 20, spawner.Y * _tileSize + _tileSize / 2 - 20);
                spriteBatch.DrawString(_font, "MOB", center, Color.White, 0, Vector2.Zero, 2f, SpriteEffects.None, 0);
            }

            // Player spawn points
            for (int i = 0; i < _playerSpawns.Count; i++)
            {
                var spawn = _playerSpawns[i];
                if (spawn.X < 0 || spawn.Y < 0) continue;

                Rectangle spawnRect = new Rectangle(spawn.X * _tileSize + 30, spawn.Y * _tileSize + 30, _tileSize - 60, _tileSize - 60);
                Color spawnColor = i == 0 ? _playerSpawnColor : Color.Cyan;
                spriteBatch.Draw(_pixel, spawnRect, spawnColor * 0.7f);

                string label = i == 0 ? "SP" : $"P{i}";
                Vector2 center = new Vector2(spawn.X * _tileSize + _tileSize / 2 - 30, spawn.Y * _tileSize + _tileSize / 2 - 20);
                spriteBatch.DrawString(_font, label, center, Color.White, 0, Vector2.Zero, 2f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Flat decorations fill the whole cell, stretched to a square, with a 6 px border in green
        /// for walkable or orange-red for blocked and a matching W/X tag.
        /// </summary>
        private void DrawDecorations(SpriteBatch spriteBatch)
        {
            // Decorations are anchored to their tiles
            foreach (var deco in _decorations)
            {
                Texture2D texture = GetDecorationTexture(deco.TextureKey);
                if (texture == null) continue;
                Rectangle destRect = new Rectangle(deco.TileX * _tileSize, deco.TileY * _tileSize, _tileSize, _tileSize);
                spriteBatch.Draw(texture, destRect, Color.White);
                Color borderColor = deco.IsOnWalkable ? Color.LimeGreen : Color.OrangeRed;
                int borderThickness = 6;
                spriteBatch.Draw(_pixel, new Rectangle(destRect.X, destRect.Y, destRect.Width, borderThickness), borderColor * 0.8f);
                spriteBatch.Draw(_pixel, new Rectangle(destRect.X, destRect.Bottom - borderThickness, destRect.Width, borderThickness), borderColor * 0.8f);
                spriteBatch.Draw(_pixel, new Rectangle(destRect.X, destRect.Y, borderThickness, destRect.Height), borderColor * 0.8f);
                spriteBatch.Draw(_pixel, new Rectangle(destRect.Right - borderThickness, destRect.Y, borderThickness, destRect.Height), borderColor * 0.8f);
                string tag = deco.IsOnWalkable ? "W" : "X";
                Vector2 textPos = new Vector2(destRect.X + 10, destRect.Y + 10);
                Rectangle bgRect = new Rectangle((int)textPos.X - 4, (int)textPos.Y - 2, 30, 28);
                spriteBatch.Draw(_pixel, bgRect, Color.Black * 0.7f);
                spriteBatch.DrawString(_font, tag, textPos, borderColor, 0, Vector2.Zero, 1.2f, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// A null key, or one missing from _decoTexByKey, gives null and the callers skip drawing;
        /// the key stays in the map data.
        /// </summary>
        private Texture2D GetDecorationTexture(string key)
        {
            return key != null && _decoTexByKey.TryGetValue(key, out Texture2D t) ? t : null;
        }

        /// <summary>
        /// Dims the screen and draws the decoration grid with the same row and column maths as
        /// HandleDecorationPopup, plus a scrollbar when there are more rows than fit.
        /// </summary>
        private void DrawDecorationPopup(SpriteBatch spriteBatch)
        {
            // Overlay
            spriteBatch.Draw(_pixel, new Rectangle(0, 0, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight), Color.Black * 0.7f);

            // Popup background
            spriteBatch.Draw(_pixel, _decorationPopupBounds, _toolPanelBg);
            DrawBorder(spriteBatch, _decorationPopupBounds, _buttonColor, 3);

            // Title
            string title = "Select Decoration";
            Vector2 titleSize = _font.MeasureString(title);
            Vector2 titlePos = new Vector2(_decorationPopupBounds.X + (_decorationPopupBounds.Width - titleSize.X) / 2, _decorationPopupBounds.Y + 15);
            spriteBatch.DrawString(_font, title, titlePos, Color.Gold);

            // Close button
            Rectangle closeBtn = new Rectangle(_decorationPopupBounds.Right - 40, _decorationPopupBounds.Y + 10, 30, 30);
            bool hCb = closeBtn.Contains(ScaledMouse.GetScaledState().Position);
            spriteBatch.Draw(_pixel, closeBtn, hCb ? Color.Red : Color.DarkRed);
            Vector2 xSize = _font.MeasureString("X");
            spriteBatch.DrawString(_font, "X", new Vector2(closeBtn.X + (30 - xSize.X) / 2, closeBtn.Y + (30 - xSize.Y) / 2), Color.White);

            // Draw decoration options as a grid
            int startY = _decorationPopupBounds.Y + 50;
            int startX = _decorationPopupBounds.X + 20;

            MouseState mouse = ScaledMouse.GetScaledState();
            for (int i = 0; i < _availableDecorations.Count; i++)
            {
                int row = i / DecoColumns - _decorationScrollOffset;
                int col = i % DecoColumns;

                if (row < 0 || row >= DecoVisibleRows) continue;

                var deco = _availableDecorations[i];
                bool isSelected = _selectedDecoration == deco.Key;

                Rectangle itemRect = new Rectangle(startX + col * (DecoItemSize + 10), startY + row * (DecoItemSize + 10), DecoItemSize, DecoItemSize);
                bool isHovered = itemRect.Contains(mouse.Position);

                Color bg = isSelected ? _buttonColor : (isHovered ? _buttonHoverColor * 0.5f : new Color(40, 35, 55));
                spriteBatch.Draw(_pixel, itemRect, bg);
                DrawBorder(spriteBatch, itemRect, isSelected ? Color.Gold : (isHovered ? _buttonHoverColor : _buttonColor * 0.5f), isSelected ? 3 : 1);

                // Draw texture
                if (deco.Texture != null)
                {
                    Rectangle texRect = itemRect;
                    texRect.Inflate(-4, -4);
                    spriteBatch.Draw(deco.Texture, texRect, Color.White);
                }
            }

            // Scroll indicators
            int totalRows = (int)Math.Ceiling(_availableDecorations.Count / (float)DecoColumns);
            // The scrollbar is drawn only when rows exceed the four visible ones, which also keeps
            // the offset division below away from zero.
            if (totalRows > DecoVisibleRows)
            {
                // Bar length is the visible share of rows times the track (popup height minus 60),
                // and its position is the offset's share of the maximum offset. With 7 rows in a
                // 440 px popup the bar is 4/7 × 380 ≈ 217 px, and at offset 3 it sits 380 − 217 =
                // 163 px down.
                int scrollbarHeight = (int)(((float)DecoVisibleRows / totalRows) * (_decorationPopupBounds.Height - 60));
                int scrollbarY = (int)(((float)_decorationScrollOffset / (totalRows - DecoVisibleRows)) * (_decorationPopupBounds.Height - 60 - scrollbarHeight));
                Rectangle scrollbar = new Rectangle(_decorationPopupBounds.Right - 15, _decorationPopupBounds.Y + 50 + scrollbarY, 8, scrollbarHeight);
                spriteBatch.Draw(_pixel, scrollbar, _buttonColor * 0.6f);
            }
        }

        /// <summary>
        /// Shows the chosen decoration in a 50 px box just right of the tool panel near its bottom;
        /// nothing is drawn if the key matches no catalogue entry.
        /// </summary>
        private void DrawSelectedDecorationIndicator(SpriteBatch spriteBatch)
        {
            DecorationEntry entry = _availableDecorations.FirstOrDefault(d => d.Key == _selectedDecoration);
            if (entry == null) return;
            int size = 50;
            Rectangle rect = new Rectangle(_toolPanelBounds.Right + 10, _toolPanelBounds.Bottom - size - 10, size, size);
            spriteBatch.Draw(_pixel, rect, new Color(40, 35, 55));
            DrawBorder(spriteBatch, rect, Color.Gold, 2);
            if (entry.Texture != null)
            {
                Rectangle inner = rect;
                inner.Inflate(-4, -4);
                spriteBatch.Draw(entry.Texture, inner, Color.White);
            }
            spriteBatch.DrawString(_font, "Selected:", new Vector2(rect.X, rect.Y - 20), Color.Gray, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Buttons with an icon show it above a small label, the eraser draws a red X, and others
        /// fall back to a centred text label; each button's hotkey sits in its top-right corner.
        /// </summary>
        private void DrawToolPanel(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_pixel, _toolPanelBounds, _toolPanelBg);
            DrawBorder(spriteBatch, _toolPanelBounds, _buttonColor, 2);

            spriteBatch.DrawString(_font, "Tools", new Vector2(_toolPanelBounds.X + 15, _toolPanelBounds.Y + 10), Color.White);

            MouseState mouse = ScaledMouse.GetScaledState();
            foreach (var btn in _toolButtons)
            {
                bool isSelected = _currentTool == btn.Tool;
                bool isHovered = btn.Bounds.Contains(mouse.Position);

                // The selected tool uses the accent colour, hovered buttons a lighter one, and the
                // rest the panel colour scaled by 2.
                Color bgColor = isSelected ? _buttonColor : (isHovered ? _buttonHoverColor * 0.7f : _toolPanelBg * 2f);
                spriteBatch.Draw(_pixel, btn.Bounds, bgColor);
                DrawBorder(spriteBatch, btn.Bounds, _buttonColor, isSelected ? 3 : 1);

                if (btn.Icon != null)
                {
                    int pad = 6;
                    // The icon area keeps 6 px padding and leaves 14 px at the bottom for the
                    // label.
                    Rectangle iconRect = new Rectangle(btn.Bounds.X + pad, btn.Bounds.Y + pad, btn.Bounds.Width - pad * 2, btn.Bounds.Height - pad * 2 - 14);
                    spriteBatch.Draw(btn.Icon, iconRect, Color.White);

                    // Icon name under the image
                    Vector2 lblSize = _font.MeasureString(btn.Label) * 0.6f;
                    Vector2 lblPos = new Vector2(btn.Bounds.X + (btn.Bounds.Width - lblSize.X) / 2, btn.Bounds.Bottom - lblSize.Y - 2);
                    spriteBatch.DrawString(_font, btn.Label, lblPos, Color.White * 0.9f, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                }
                else if (btn.Tool == EditorTool.Eraser)
                {
                    // X icon for eraser + label
                    string x = "X";
                    Vector2 xSize = _font.MeasureString(x) * 1.5f;
                    Vector2 xPos = new Vector2(btn.Bounds.X + (btn.Bounds.Width - xSize.X) / 2, btn.Bounds.Y + (btn.Bounds.Height - xSize.Y) / 2 - 8);
                    spriteBatch.DrawString(_font, x, xPos, Color.Red, 0, Vector2.Zero, 1.5f, SpriteEffects.None, 0);

                    Vector2 lblSize = _font.MeasureString(btn.Label) * 0.6f;
                    Vector2 lblPos = new Vector2(btn.Bounds.X + (btn.Bounds.Width - lblSize.X) / 2, btn.Bounds.Bottom - lblSize.Y - 2);
                    spriteBatch.DrawString(_font, btn.Label, lblPos, Color.White * 0.9f, 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                }
                else
                {
                    Vector2 labelSize = _font.MeasureString(btn.Label);
                    Vector2 labelPos = new Vector2(btn.Bounds.X + (btn.Bounds.Width - labelSize.X) / 2, btn.Bounds.Y + (btn.Bounds.Height - labelSize.Y) / 2);
                    spriteBatch.DrawString(_font, btn.Label, labelPos, Color.White);
                }

                // Hotkey
                Vector2 hotkeySize = _font.MeasureString(btn.Hotkey) * 0.5f;
                Vector2 hotkeyPos = new Vector2(btn.Bounds.Right - hotkeySize.X - 3, btn.Bounds.Y + 2);
                spriteBatch.DrawString(_font, btn.Hotkey, hotkeyPos, Color.Gold * 0.7f, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0);
            }

            // Current spawn index indicator
            if (_currentTool == EditorTool.PlacePlayerSpawn)
            {
                // The spawn, lava and decoration hints share one spot beside the panel; only one
                // shows at a time because each depends on a different current tool.
                string spawnText = _currentSpawnIndex == 0 ? "Single Player" : $"Multiplayer P{_currentSpawnIndex}";
                Vector2 pos = new Vector2(_toolPanelBounds.Right + 10, _toolPanelBounds.Y + 10);
                spriteBatch.DrawString(_font, "Spawn: " + spawnText, pos, Color.LimeGreen);
                spriteBatch.DrawString(_font, "(Press TAB to cycle)", pos + new Vector2(0, 25), Color.Gray);
            }

            if (_currentTool == EditorTool.PlaceLava)
            {
                Vector2 pos = new Vector2(_toolPanelBounds.Right + 10, _toolPanelBounds.Y + 10);
                // Display names differ from the stored style: "Ice" reads as Cold Lava and
                // "Desert" as Purple Lava.
                string name = _lavaStyle == "Ice" ? "Cold Lava" : _lavaStyle == "Desert" ? "Purple Lava" : _lavaStyle == "Water" ? "Water" : "Lava";
                spriteBatch.DrawString(_font, "Style: " + name, pos, LavaColorForStyle());
                spriteBatch.DrawString(_font, "(Press B to cycle)", pos + new Vector2(0, 25), Color.Gray);
            }

            // Current decoration indicator
            if (_currentTool == EditorTool.PlaceDecoration && _selectedDecoration != null)
            {
                Vector2 pos = new Vector2(_toolPanelBounds.Right + 10, _toolPanelBounds.Y + 10);
                spriteBatch.DrawString(_font, "Deco: " + _selectedDecoration, pos, Color.Cyan);
                spriteBatch.DrawString(_font, "(Press 5 to change)", pos + new Vector2(0, 25), Color.Gray);
            }
        }

        private void DrawSavePanel(SpriteBatch spriteBatch)
        {
            // Offsets match the hit tests in HandleToolSelection (name field +30, Save +70) and
            // the rectangles built in InitializeToolButtons and Update (Preview +120, Triggers
            // +170).
            spriteBatch.Draw(_pixel, _savePanelBounds, _toolPanelBg);
            DrawBorder(spriteBatch, _savePanelBounds, _buttonColor, 2);

            spriteBatch.DrawString(_font, "Map Name:", new Vector2(_savePanelBounds.X + 10, _savePanelBounds.Y + 10), Color.White);

            // Map name field
            Rectangle nameField = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 30, _savePanelBounds.Width - 20, 30);
            spriteBatch.Draw(_pixel, nameField, _isTypingMapName ? new Color(50, 45, 60) : new Color(35, 30, 45));
            DrawBorder(spriteBatch, nameField, _isTypingMapName ? Color.Gold : _buttonColor, 1);

            // The trailing bar marks the field while typing; it is only drawn, never stored in the
            // name.
            string nameText = _mapNameInput + (_isTypingMapName ? "|" : "");
            spriteBatch.DrawString(_font, nameText, new Vector2(nameField.X + 5, nameField.Y + 5), Color.White);

            // Save button
            Rectangle saveBtn = new Rectangle(_savePanelBounds.X + 10, _savePanelBounds.Y + 70, _savePanelBounds.Width - 20, 40);
            bool hSv = saveBtn.Contains(ScaledMouse.GetScaledState().Position);
            spriteBatch.Draw(_pixel, saveBtn, hSv ? _buttonHoverColor : _buttonColor);
            Vector2 saveSize = _font.MeasureString("Save Map");
            Vector2 savePos = new Vector2(saveBtn.X + (saveBtn.Width - saveSize.X) / 2, saveBtn.Y + (saveBtn.Height - saveSize.Y) / 2);
            spriteBatch.DrawString(_font, "Save Map", savePos, Color.White);

            bool hPv = _previewButtonBounds.Contains(ScaledMouse.GetScaledState().Position);
            spriteBatch.Draw(_pixel, _previewButtonBounds, hPv ? _previewHoverColor : _previewButtonColor);
            Vector2 pvSize = _font.MeasureString("Preview Map");
            Vector2 pvPos = new Vector2(_previewButtonBounds.X + (_previewButtonBounds.Width - pvSize.X) / 2, _previewButtonBounds.Y + (_previewButtonBounds.Height - pvSize.Y) / 2);
            spriteBatch.DrawString(_font, "Preview Map", pvPos, Color.White);

            bool hTr = _triggersButtonBounds.Contains(ScaledMouse.GetScaledState().Position);
            spriteBatch.Draw(_pixel, _triggersButtonBounds, hTr ? _buttonHoverColor : _buttonColor);
            // The button label shows the current number of triggers.
            string trigTxt = $"Triggers ({_triggers.Count})";
            Vector2 trSz = _font.MeasureString(trigTxt);
            spriteBatch.DrawString(_font, trigTxt, new Vector2(_triggersButtonBounds.X + (_triggersButtonBounds.Width - trSz.X) / 2, _triggersButtonBounds.Y + (_triggersButtonBounds.Height - trSz.Y) / 2), Color.White);
        }

        /// <summary>
        /// Drawn top to bottom by DrawHelpText; lines containing "[W]" or "[X]" and the legend
        /// title get their own colours, so editing that text changes how they are coloured.
        /// </summary>
        private static readonly string[] HelpLines =
        {
            "Controls:",
            "C: Cursor (select things)",
            "1-5 / Click: Select tool",
            "6: Tower  8: Monster",
            "9: Hero  0: Lava paint",
            "B: Cycle lava style",
            "T: Trigger editor",
            "E: Eraser",
            "V: Toggle iso/flat view",
            "Left Click: Place",
            "Right/Middle Click: Pan",
            "Scroll: Zoom",
            "WASD: Move camera",
            "Tab: Cycle spawn point",
            "Ctrl+S: Quick save",
            "ESC: Exit editor",
            "",
            "Decoration Legend:",
            "Green border [W] = Walkable",
            "Orange border [X] = Wall/Blocked",
        };

        private void DrawHelpText(SpriteBatch spriteBatch)
        {
            // The block is anchored bottom-left at 20 px per line: with the 20 lines above, the
            // first line is at ScreenHeight − 420.
            int y = GameSession.GetInstance().ScreenHeight - HelpLines.Length * 20 - 20;
            for (int i = 0; i < HelpLines.Length; i++)
            {
                Color c = Color.Gray * 0.8f;
                if (HelpLines[i].Contains("[W]")) c = Color.LimeGreen;
                else if (HelpLines[i].Contains("[X]")) c = Color.OrangeRed;
                else if (HelpLines[i] == "Decoration Legend:") c = Color.Gold;
                spriteBatch.DrawString(_font, HelpLines[i], new Vector2(20, y + i * 20), c);
            }
        }

        /// <summary>
        /// Draws four strips inside rect, so the border never extends beyond it; the corners are
        /// painted twice.
        /// </summary>
        private void DrawBorder(SpriteBatch spriteBatch, Rectangle rect, Color color, int thickness)
        {
            spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
            spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
            spriteBatch.Draw(_pixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
            spriteBatch.Draw(_pixel, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
        }
    }
}
