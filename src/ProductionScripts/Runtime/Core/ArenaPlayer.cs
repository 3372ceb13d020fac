/*
 * Holds a chess piece's stats and state, and turns it into a stick-controlled fighter during
 * duels. Awake fills HP to the maximum, marks the piece as left with its first moves and castling
 * open, and copies the magic powers with their use counts when GameSettings.Magic is on. Other
 * code changes HP, XP, side, powers and move flags through SetHp, SetXp, FlipRight, useMagic and
 * Moved, and OnHit and OnXp notify listeners. Between Fight and StopFight, Update reads this
 * side's sticks to move within the bounds and to attack. Attacks are melee by distance or a shot
 * that a coroutine flies until it hits, leaves the area or the duel ends.
 */
using System.Collections;
using UnityEngine;

public class ArenaPlayer : MonoBehaviour
{
    public enum MAGIC
    {
        Move,
        Cancel,
        Null,
        Revive,
        Boost,
        Curse,
        Heal,
        Summon,
        Trap,
        Flip,
        Project,
        Bless,
        Archers
    }

    public delegate void HitHandler();
    public delegate void XpHandler();

    public event HitHandler OnHit;
    public event XpHandler OnXp;

    [SerializeField] private string pieceName;
    [SerializeField] private int maxHp;
    [SerializeField] private int maxXp;
    [SerializeField] private ArenaPlayer upgradePath;
    [SerializeField] private bool king;
    [SerializeField] private bool pawn;
    [SerializeField] private bool summon;
    [SerializeField] private bool mele;
    [SerializeField] private bool castles;
    [SerializeField] private float meleRange;
    [SerializeField] private float speed;
    [SerializeField] private float attackCooldown;
    [SerializeField] private float shotSpeed;
    [SerializeField] private int damage;
    [SerializeField] private int attackValue;
    [SerializeField] private int boostValue;
    [SerializeField] private int curseValue;
    [SerializeField] private int healValue;
    [SerializeField] private int reviveValue;
    [SerializeField] private Vector3[] pathNodes;
    [SerializeField] private Vector3[] firstPathNodes;
    [SerializeField] private MagicalPower[] magic;
    [SerializeField] private LineRenderer sprite;
    [SerializeField] private GameObject shotPF;

    private bool fighting;
    private ArenaPlayer opponent;
    private Vector2 bounds;
    private Vector2 facing;
    private float cooldown;

    public string PieceName => pieceName;
    public bool Left { get; private set; }
    public bool King => king;
    public bool Pawn => pawn;
    public bool Summon => summon;
    public bool castle { get; private set; }
    public bool Mele => mele;
    public bool Cursed { get; set; }
    public float MeleRange => meleRange;
    public bool InitialMovesAvail { get; private set; }
    public int Hp { get; private set; }
    public int MaxHp => maxHp;
    public int Xp { get; private set; }
    public int MaxXp => maxXp;
    public ArenaPlayer UpgradePath => upgradePath;
    public int AttackValue => attackValue;
    public int BoostValue => boostValue;
    public int CurseValue => curseValue;
    public int HealValue => healValue;
    public int ReviveValue => reviveValue;
    public MagicalPower[] Magic { get; private set; }
    public int[] MagicCount { get; private set; }
    public LineRenderer Sprite => sprite;

    /// <summary>
    /// First-move nodes are used only while InitialMovesAvail is set and they are not empty; a pawn
    /// gives (1,0,2) before Moved and (1,0,1) after. Never returns null.
    /// </summary>
    public Vector3[] PathNodes
    {
        get
        {
            if (InitialMovesAvail && firstPathNodes != null && firstPathNodes.Length > 0)
                return firstPathNodes;
            return pathNodes != null ? pathNodes : new Vector3[0];
        }
    }

    private void Awake()
    {
        Hp = maxHp;
        // Every piece starts on the left side; FlipRight is what moves it to the right.
        Left = true;
        InitialMovesAvail = true;
        castle = castles;
        if (GameSettings.Magic && magic != null)
        {
            // Shallow copy: the MagicalPower objects stay shared with the prefab, and uses are
            // counted in MagicCount rather than on them.
            Magic = (MagicalPower[])magic.Clone();
            MagicCount = new int[magic.Length];
            for (int i = 0; i < magic.Length; ++i)
                MagicCount[i] = magic[i].Count;
        }
        else
        {
            Magic = new MagicalPower[0];
            MagicCount = new int[0];
        }
        if (sprite)
            sprite.startColor = sprite.endColor = PlayerColor.Player1Sprite;
    }

    public void SetHp(int hp, bool hit)
    {
        // A negative hp restores full HP; otherwise it is capped at maxHp. With maxHp 25,
        // SetHp(-1) gives 25, SetHp(30) gives 25 and SetHp(10) gives 10. hurt passes at least 0,
        // so a hit never triggers the restore.
        Hp = hp < 0 ? maxHp : Mathf.Min(hp, maxHp);
        if (hit && OnHit != null)
            OnHit();
    }

    public void SetXp(int xp)
    {
        Xp = xp;
        if (OnXp != null)
            OnXp();
    }

    /// <summary>
    /// Only the first power with the id is used; when its count reaches 0 it is removed from both
    /// arrays, which keeps them aligned. An id the piece lacks changes nothing.
    /// </summary>
    public void useMagic(MAGIC id)
    {
        for (int i = 0; i < Magic.Length; ++i)
        {
            if (Magic[i].Id != id)
                continue;
            MagicCount[i]--;
            if (MagicCount[i] <= 0)
            {
                MagicalPower[] powers = new MagicalPower[Magic.Length - 1];
                int[] counts = new int[Magic.Length - 1];
                for (int j = 0, k = 0; j < Magic.Length; ++j)
                {
                    if (j == i)
                        continue;
                    powers[k] = Magic[j];
                    counts[k++] = MagicCount[j];
                }
                Magic = powers;
                MagicCount = counts;
            }
            return;
        }
    }

    public ArenaPlayer FlipRight()
    {
        // Toggles, so two calls return the piece to the left; the sprite's x scale is negated for
        // the right side and its colour switches player.
        Left = !Left;
        if (sprite)
        {
            Vector3 scale = sprite.transform.localScale;
            scale.x = Mathf.Abs(scale.x) * (Left ? 1 : -1);
            sprite.transform.localScale = scale;
            sprite.startColor = sprite.endColor = Left ? PlayerColor.Player1Sprite : PlayerColor.Player2Sprite;
        }
        return this;
    }

    public void Moved()
    {
        // Any move ends both the first-move nodes and castling for this piece.
        InitialMovesAvail = false;
        castle = false;
    }

    public void Attacked()
    {
        if (OnHit != null)
            OnHit();
    }

    // duel on: the sticks move and attack inside +-bounds of the local position (the arena is the parent)
    public void Fight(ArenaPlayer opponent, Vector2 bounds)
    {
        this.opponent = opponent;
        this.bounds = bounds;
        fighting = true;
        cooldown = 0;
        facing = opponent ? (Vector2)(opponent.transform.localPosition - transform.localPosition) : Vector2.zero;
        // The start facing points at the opponent; with no opponent or the same position, it faces
        // +x for a left fighter and -x for a right one.
        facing = facing.sqrMagnitude > 0 ? facing.normalized : new Vector2(Left ? 1 : -1, 0);
    }

    public void StopFight()
    {
        fighting = false;
        opponent = null;
    }

    private void Update()
    {
        if (!fighting || Hp <= 0 || !opponent)
            return;

        // ClampMagnitude keeps diagonals from moving faster, so (1,1) becomes about (0.71,0.71);
        // the stick's y is negated before use.
        Vector2 move = Vector2.ClampMagnitude(new Vector2(TileSelection.Axis(ChessInput.Label.LEFT_X, Left), -TileSelection.Axis(ChessInput.Label.LEFT_Y, Left)), 1);
        // A stick under 0.1 magnitude (0.01 squared) keeps the previous facing.
        if (move.sqrMagnitude > 0.01f)
            facing = move.normalized;
        Vector3 position = transform.localPosition + (Vector3)(move * speed * Time.deltaTime);
        // With bounds (5,3) the fighter stays within x -5 to 5 and y -3 to 3 of the arena.
        position.x = Mathf.Clamp(position.x, -bounds.x, bounds.x);
        position.y = Mathf.Clamp(position.y, -bounds.y, bounds.y);
        transform.localPosition = position;

        cooldown -= Time.deltaTime;
        Vector2 aim = new Vector2(TileSelection.Axis(ChessInput.Label.RIGHT_X, Left), -TileSelection.Axis(ChessInput.Label.RIGHT_Y, Left));
        // A right stick pushed past 0.5 aims and attacks; otherwise holding BUTTON_0 attacks along
        // the last facing.
        if (aim.magnitude > 0.5f)
        {
            facing = aim.normalized;
            attack();
        }
        else if (TileSelection.Button(ChessInput.Label.BUTTON_0, Left))
        {
            attack();
        }
    }

    private void attack()
    {
        if (cooldown > 0)
            return;
        // The cooldown restarts even when a melee swing is out of range, so a miss also costs the
        // full attackCooldown.
        cooldown = attackCooldown;
        if (mele)
        {
            if (Vector2.Distance(transform.localPosition, opponent.transform.localPosition) <= meleRange)
                hurt(opponent);
        }
        else if (shotPF)
        {
            StartCoroutine(shoot(opponent, facing));
        }
    }

    private void hurt(ArenaPlayer target)
    {
        // HP is floored at 0, so a hit never reaches SetHp's negative-value restore.
        target.SetHp(Mathf.Max(target.Hp - damage, 0), true);
    }

    private IEnumerator shoot(ArenaPlayer target, Vector2 direction)
    {
        // The shot is made under the arena, so its local position shares the fighters'
        // coordinates; it is rotated to the firing direction.
        GameObject shot = Instantiate(shotPF, transform.parent);
        shot.transform.localPosition = transform.localPosition;
        shot.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        LineRenderer line = shot.GetComponentInChildren<LineRenderer>();
        if (line)
            line.startColor = line.endColor = Left ? PlayerColor.Player1Projectile : PlayerColor.Player2Projectile;

        // Flies straight at shotSpeed; it stops when the duel ends, either fighter dies or the
        // target is gone, it comes within 0.5 units of the target, or it passes 1 unit beyond the
        // bounds.
        while (shot && fighting && Hp > 0 && target && target.Hp > 0)
        {
            Vector3 position = shot.transform.localPosition + (Vector3)(direction * shotSpeed * Time.deltaTime);
            shot.transform.localPosition = position;
            if (Vector2.Distance(position, target.transform.localPosition) < 0.5f)
            {
                hurt(target);
                break;
            }
            if (Mathf.Abs(position.x) > bounds.x + 1 || Mathf.Abs(position.y) > bounds.y + 1)
                break;
            yield return null;
        }
        if (shot)
            Destroy(shot);
    }
}
