/*
 * Sizes a walled tray to the main camera, keeps idle dice of each kind parked under pool
 * transforms, and runs a dice roll as a coroutine that ends in a callback. PerformDiceRoll parses
 * the phrase, borrows or instantiates dice through AddToRollingPool, and launches the physical
 * ones. It then loops through GenerateResults, which waits for the rigidbodies to sleep and hands
 * off to ReturnResults to read each die. Exploding dice are relaunched and the loop repeats; the
 * final pass applies keep and remove rules, formats text in GetTheFullDisplay, returns every die
 * via MoveEverythingBackToPool and invokes the callback. RollIngInProgress blocks overlapping
 * rolls, TrayWallPositions holds the wall positions each roll restores after GenerateResults
 * pushes the walls outward, and GetDisplayResultsHeader separately folds per-phrase results into
 * one total and heading.
 */
using SellaTro.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using static SellaTro.Dice.CS_Dice;
using static SellaTro.CS_GlobalCollections;

namespace SellaTro.Dice
{
    public class CS_DiceTray : MonoBehaviour
    {
        /// <summary>
        /// The floor of the tray. SetUpDiceTray scales it from the camera, and its position is the
        /// point every launch force is aimed at, both on the first throw and on relaunches.
        /// </summary>
        [Header("Dice Tray Setup")]
        [SerializeField] Transform Base;
        /// <summary>
        /// Needs a Renderer: its world bounds become MinDropZone and MaxDropZone, the x and y area
        /// that DropIn starting positions are picked from.
        /// </summary>
        [SerializeField] Transform InsideZone;
        /// <summary>
        /// Given to every die whose DiceType is Coin, whatever material ID the phrase asks for.
        /// </summary>
        public Material CoinMaterial;
        /// <summary>
        /// Indexed by the phrase's DiceMaterialID; an ID outside the array falls back to element 0,
        /// so the array needs at least one entry whenever a non-coin die is rolled.
        /// </summary>
        public Material[] Materials;

        /// <summary>
        /// The four walls are centred on the floor edges by SetUpDiceTray, copied into
        /// TrayWallPositions, and moved 0.5 outward and back again during each roll.
        /// </summary>
        [Space]
        [SerializeField] Transform LeftWall;
        [SerializeField] Transform RightWall;
        [SerializeField] Transform TopWall;
        [SerializeField] Transform BottomWall;
        /// <summary>
        /// Extra width (x) and height (y) added to the camera-derived floor size before the walls
        /// are placed against it.
        /// </summary>
        [SerializeField] Vector2 BaseOversize;

        /// <summary>
        /// Instantiated when a phrase's side count has no physical pool, or when the roll asks for
        /// no physical dice; such dice carry NonPhysicalRollSides above zero and are never
        /// launched.
        /// </summary>
        [Space]
        [SerializeField] GameObject NonPhysicalDicePrefab;

        /// <summary>
        /// GenerateResults starts its counter at 0.5 and adds 0.5 per settle pass, so the default
        /// of 4 ends the wait on the seventh pass, about 3.5 seconds of half-second waits after the
        /// initial one-second delay; a relaunch restarts the counter.
        /// </summary>
        [Space]
        [SerializeField] float MaxPhysicsSeconds = 4; //The maximum number of seconds before returning will continue even if dice haven't stopped moving
        /// <summary>
        /// Z of the floor. Walls are centred WallHeight/2 further toward negative z, so with the
        /// defaults (-5 and 5) they span z -10 to -5, and starting positions are picked between z
        /// -10 and -14, on the open side.
        /// </summary>
        [SerializeField] float BasePosition = -5;
        /// <summary>
        /// Multiplies 2·tan(0.5·fieldOfView) to give the floor height before BaseOversize; the
        /// floor width is that height times the camera aspect.
        /// </summary>
        [SerializeField] float BaseMultiplier = 0.35f;
        /// <summary>
        /// Depth of each wall along z; also the z size given to the inside zone.
        /// </summary>
        [SerializeField] float WallHeight = 5;
        /// <summary>
        /// Thickness of the walls and the floor. InsideZone subtracts one wall thickness from each
        /// span, which leaves the zone exactly between the walls' inner faces.
        /// </summary>
        [SerializeField] float Thickness = 0.5f;
        /// <summary>
        /// Read by GetStartingPosition to choose where dice appear; the launch force and torque are
        /// the same for both values.
        /// </summary>
        [SerializeField] ENUM_RollThrowType RollThrowType;

        /// <summary>
        /// Each list is indexed by the phrase's DiceModelID with a fallback to element 0. The
        /// prefab argument is evaluated on every roll of that type, even when the pool already
        /// holds enough dice, so each list needs an entry for any type rolled physically.
        /// </summary>
        [Header("Dice Prefabs")]
        [SerializeField] List<GameObject> AvailableCoinPrefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD2Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD3Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD4Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD6Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD8Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD10Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD10pcPrefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD12Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD20Prefabs = new List<GameObject>();
        [SerializeField] List<GameObject> AvailableD100Prefabs = new List<GameObject>();

        [Header("Dice Pool")]
        [SerializeField] Transform RollingPoolTransform;
        /// <summary>
        /// Dice of the current roll, in the order they were added. Phrases are added one after
        /// another, so each phrase's dice sit together; GetTheFullDisplay and the d10pc pairing in
        /// ReturnResults depend on that. The list stays filled after a roll and is emptied by the
        /// next PerformDiceRoll once it has returned those dice.
        /// </summary>
        private List<CS_Dice> RollingPool = new List<CS_Dice>();
        /// <summary>
        /// Parking transforms for idle dice of each type; after MoveEverythingBackToPool their
        /// children are inactive and kinematic.
        /// </summary>
        [Space]
        [SerializeField] Transform CoinPoolTransform;
        [SerializeField] Transform D2PoolTransform;
        [SerializeField] Transform D3PoolTransform;
        [SerializeField] Transform D4PoolTransform;
        [SerializeField] Transform D6PoolTransform;
        [SerializeField] Transform D8PoolTransform;
        [SerializeField] Transform D10PoolTransform;
        [SerializeField] Transform D10pcPoolTransform;
        [SerializeField] Transform D12PoolTransform;
        [SerializeField] Transform D20PoolTransform;
        [SerializeField] Transform D100PoolTransform;
        /// <summary>
        /// Also receives any die whose DiceType matches none of the physical cases.
        /// </summary>
        [Space]
        [SerializeField] Transform NonPhysicalDicePoolTransform;
        /// <summary>
        /// Rebuilt from the pool transforms' children by CalculatePoolQtys; AddToRollingPool
        /// removes entries as it borrows, so they match the scene again only after a rebuild.
        /// </summary>
        private List<CS_Dice> CoinPool = new List<CS_Dice>();
        private List<CS_Dice> D2Pool = new List<CS_Dice>();
        private List<CS_Dice> D3Pool = new List<CS_Dice>();
        private List<CS_Dice> D4Pool = new List<CS_Dice>();
        private List<CS_Dice> D6Pool = new List<CS_Dice>();
        private List<CS_Dice> D8Pool = new List<CS_Dice>();
        private List<CS_Dice> D10Pool = new List<CS_Dice>();
        private List<CS_Dice> D10pcPool = new List<CS_Dice>();
        private List<CS_Dice> D12Pool = new List<CS_Dice>();
        private List<CS_Dice> D20Pool = new List<CS_Dice>();
        private List<CS_Dice> D100Pool = new List<CS_Dice>();
        private List<CS_Dice> NonPhysicalDicePool = new List<CS_Dice>();

        /// <summary>
        /// Index 0 left, 1 right, 2 top, 3 bottom: the wall positions from SetUpDiceTray, used to
        /// put the walls back after GenerateResults shifts them.
        /// </summary>
        private Vector3[] TrayWallPositions = new Vector3[4];

        /// <summary>
        /// PerformDiceRoll compares only against NoPhysicalDice, so the other two values both take
        /// the physical path in this class.
        /// </summary>
        public enum ENUM_RollPhysicalType
        {
            NoPhysicalDice = 0,
            MixtureIfPhysicalDiceExist = 1,
            AllOrNoPhysicalDice = 2,
        }

        /// <summary>
        /// ThrowIn places a die 0.2 outside a randomly chosen wall; DropIn places it over a random
        /// point of the inside zone.
        /// </summary>
        public enum ENUM_RollThrowType
        {
            ThrowIn,
            DropIn,
        }

        /// <summary>
        /// Set once parsing yields at least one phrase and cleared in the final ReturnResults pass
        /// just before the callback; while it is set, PerformDiceRoll exits without a callback.
        /// </summary>
        [NonSerialized] public bool RollIngInProgress = false;
        /// <summary>
        /// World-space bounds of InsideZone's renderer, captured once in SetUpDiceTray and used
        /// only for DropIn positions.
        /// </summary>
        private Vector3 MinDropZone = new Vector3();
        private Vector3 MaxDropZone = new Vector3();

        /// <summary>
        /// Setup runs before the first return to pool; with RollingPool still empty,
        /// MoveEverythingBackToPool only rebuilds the pool lists from the scene's children.
        /// </summary>
        private void Start()
        {
            SetUpDiceTray();
            MoveEverythingBackToPool();
        }

        /// <summary>
        /// Tray height is |2·tan(0.5·fieldOfView)·BaseMultiplier|, and the floor is that height
        /// times Camera.main.aspect wide, plus BaseOversize. The walls are then placed on the
        /// floor's edges and sized to its sides, the floor is enlarged, and the inside zone and
        /// wall snapshot are derived from the final wall transforms, so the order of these steps
        /// matters.
        /// </summary>
        private void SetUpDiceTray()
        {
            //Sets up the base so it fits inside the camera field-of-view.
            //  The 0.35f is just a nice looking number to keep everything contained in view for all spawns
            float TrayHeight = Mathf.Abs(2.0f * Mathf.Tan(0.5f * Camera.main.fieldOfView) * BaseMultiplier);

            Base.position = new Vector3(0, 0, BasePosition-0.01f); //This gives us the left over room against the other three walls so its not too tight of a fit
            // Thickness is the floor's z scale; x and y are the camera-derived width and height.
            Base.localScale = new Vector3(TrayHeight * Camera.main.aspect + BaseOversize.x, TrayHeight + BaseOversize.y, Thickness);
            
            // Walls sit on the floor edges: a floor 12 wide and 8 high puts the left and right
            // walls at x -6 and 6 and the top and bottom walls at y 4 and -4.
            LeftWall.position = new Vector3((Base.localScale.x * -1) / 2, 0, (WallHeight / -2) + BasePosition);
            RightWall.position = new Vector3((Base.localScale.x) / 2, 0, (WallHeight / -2) + BasePosition);
            TopWall.position = new Vector3(0, (Base.localScale.y) / 2, (WallHeight / -2) + BasePosition);
            BottomWall.position = new Vector3(0, (Base.localScale.y * -1) / 2, (WallHeight / -2) + BasePosition);

            // Side walls take the floor height as their length, top and bottom take its width;
            // this happens before the 1.5 enlargement so they match the unenlarged floor.
            LeftWall.localScale = new Vector3(Thickness, Base.localScale.y, WallHeight);
            RightWall.localScale = new Vector3(Thickness, Base.localScale.y, WallHeight);
            TopWall.localScale = new Vector3(Base.localScale.x, Thickness, WallHeight);
            BottomWall.localScale = new Vector3(Base.localScale.x, Thickness, WallHeight);

            // Runs after the walls are sized, so the walls still enclose the original area while
            // the floor reaches a quarter of its original width and height past each wall.
            Base.localScale = new Vector3(Base.localScale.x *1.5f, Base.localScale.y * 1.5f, Base.localScale.z);

            //Sets the position and sizing for the inside zone which will be used to determine where the dice is placed when rolling via the drop-in method
            InsideZone.position = new Vector3(Base.position.x, Base.position.y, LeftWall.position.z);
            // Each wall is centred on an edge, so half its thickness intrudes on each side;
            // subtracting one full thickness gives the inner span. With walls at x -6 and 6 and
            // thickness 0.5 the zone is 11.5 wide.
            InsideZone.localScale = new Vector3(Mathf.Abs(LeftWall.position.x) + RightWall.position.x - RightWall.localScale.x, Mathf.Abs(BottomWall.position.y) + TopWall.position.y - TopWall.localScale.y, WallHeight);

            //Determines the width, height, and length bounds for the inside zone
            Renderer rend = InsideZone.gameObject.GetComponent<Renderer>();
            // Captured once here; the wall moves made later in GenerateResults do not change the
            // DropIn area.
            MinDropZone = rend.bounds.min;
            MaxDropZone = rend.bounds.max;

            // Copies of the setup positions; every later wall restore reads these rather than the
            // live transforms.
            TrayWallPositions[0] = new Vector3(LeftWall.position.x, LeftWall.position.y, LeftWall.position.z);
            TrayWallPositions[1] = new Vector3(RightWall.position.x, RightWall.position.y, RightWall.position.z);
            TrayWallPositions[2] = new Vector3(TopWall.position.x, TopWall.position.y, TopWall.position.z);
            TrayWallPositions[3] = new Vector3(BottomWall.position.x, BottomWall.position.y, BottomWall.position.z);
        }

        /// <summary>
        /// Rebuilds each list from all CS_Dice under its pool transform, inactive ones included
        /// (the true argument), so parked dice and dice instantiated during rolls are counted. Each
        /// list is cleared first, so a rebuild never duplicates entries.
        /// </summary>
        private void CalculatePoolQtys()
        {
            //Set the physical dice quantities
            CoinPool.Clear();
            foreach (CS_Dice dice in CoinPoolTransform.GetComponentsInChildren<CS_Dice>(true)) { CoinPool.Add(dice); }

            D2Pool.Clear();
            foreach (CS_Dice dice in D2PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D2Pool.Add(dice); }

            D3Pool.Clear();
            foreach (CS_Dice dice in D3PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D3Pool.Add(dice); }

            D4Pool.Clear();
            foreach (CS_Dice dice in D4PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D4Pool.Add(dice); }

            D6Pool.Clear();
            foreach (CS_Dice dice in D6PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D6Pool.Add(dice); }

            D8Pool.Clear();
            foreach (CS_Dice dice in D8PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D8Pool.Add(dice); }

            D10Pool.Clear();
            foreach (CS_Dice dice in D10PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D10Pool.Add(dice); }

            D10pcPool.Clear();
            foreach (CS_Dice dice in D10pcPoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D10pcPool.Add(dice); }

            D12Pool.Clear();
            foreach (CS_Dice dice in D12PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D12Pool.Add(dice); }

            D20Pool.Clear();
            foreach (CS_Dice dice in D20PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D20Pool.Add(dice); }

            D100Pool.Clear();
            foreach (CS_Dice dice in D100PoolTransform.GetComponentsInChildren<CS_Dice>(true)) { D100Pool.Add(dice); }

            NonPhysicalDicePool.Clear();
            foreach (CS_Dice dice in NonPhysicalDicePoolTransform.GetComponentsInChildren<CS_Dice>(true)) { NonPhysicalDicePool.Add(dice); }
        }

        /// <summary>
        /// Sends the current roll's dice back to their type's pool transform, resets their roll
        /// state, and switches off their physics and GameObject. Instances made by AddToRollingPool
        /// end up here too, so a pool grows to the largest count any roll has needed. RollingPool
        /// itself is not cleared here.
        /// </summary>
        private void MoveEverythingBackToPool()
        {
            //Move the dice back into the pool transforms
            foreach (CS_Dice dice in RollingPool)
            {
                //To make the dice as unobtrusive as possible, they are placed in the pool transforms
                switch (dice.DiceType)
                {
                    case ENUM_DiceType.Coin:
                        dice.gameObject.transform.SetParent(CoinPoolTransform.transform);
                        break;

                    case ENUM_DiceType.d2:
                        dice.gameObject.transform.SetParent(D2PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d3:
                        dice.gameObject.transform.SetParent(D3PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d4:
                        dice.gameObject.transform.SetParent(D4PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d6:
                        dice.gameObject.transform.SetParent(D6PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d8:
                        dice.gameObject.transform.SetParent(D8PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d10:
                        dice.gameObject.transform.SetParent(D10PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d10pc:
                        dice.gameObject.transform.SetParent(D10pcPoolTransform.transform);
                        break;

                    case ENUM_DiceType.d12:
                        dice.gameObject.transform.SetParent(D12PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d20:
                        dice.gameObject.transform.SetParent(D20PoolTransform.transform);
                        break;

                    case ENUM_DiceType.d100:
                        dice.gameObject.transform.SetParent(D100PoolTransform.transform);
                        break;

                    // Any other DiceType, including the non-physical dice, goes to the
                    // non-physical pool.
                    default:
                        dice.gameObject.transform.SetParent(NonPhysicalDicePoolTransform.transform);
                        break;
                }

                // DiceID -1 ties the die to no phrase; Result -1 and ReadyToRoll false mark it as
                // unrolled.
                dice.DiceID = -1;
                dice.DiceExplodedQty = 0;
                dice.ReadyToRoll = false;
                dice.Result = -1;
                dice.UseInResults = true;

                // Kinematic, without gravity and inactive, so parked dice neither move nor collide
                // with the tray.
                dice.Rigidbody.isKinematic = true;
                dice.Rigidbody.useGravity = false;
                dice.gameObject.SetActive(false);
            }

            // Rebuilt after reparenting so the lists reflect where the dice now sit.
            CalculatePoolQtys();
        }

        /// <summary>
        /// Coroutine that drives one whole roll. _Finished receives the first phrase's
        /// ParametersDice, the formatted result text, one DiceResults per phrase and the
        /// SuppressTotal flag. It is invoked once, at the end of the final pass, and not at all
        /// when a roll is already running or the phrase parses to nothing.
        /// </summary>
        public IEnumerator PerformDiceRoll(ENUM_RollPhysicalType _RollType, string _DiceToRollIn, UnityAction<string, string, CS_DiceParser.DiceResults[], bool> _Finished)
        {
            // An overlapping request is dropped silently, not queued.
            if (RollIngInProgress) 
            { 
                yield break;
            }

            // A fresh parser per roll; from here on each phrase's index in this list is used as
            // the DiceID of its dice.
            CS_DiceParser _DiceParser = new CS_DiceParser();
            List<CS_DiceParser.PhraseValidator> _ParsedDice = _DiceParser.RollNew(_DiceToRollIn);
            // An empty parse falls to the final else and ends the coroutine without touching the
            // tray or the flag.
            if (_ParsedDice.Count > 0)
            {
                RollIngInProgress = true;
                // The previous roll may have left the walls shifted outward, so they are put back
                // before any die is launched.
                LeftWall.position = new Vector3(TrayWallPositions[0].x, TrayWallPositions[0].y, TrayWallPositions[0].z);
                RightWall.position = new Vector3(TrayWallPositions[1].x, TrayWallPositions[1].y, TrayWallPositions[1].z);
                TopWall.position = new Vector3(TrayWallPositions[2].x, TrayWallPositions[2].y, TrayWallPositions[2].z);
                BottomWall.position = new Vector3(TrayWallPositions[3].x, TrayWallPositions[3].y, TrayWallPositions[3].z);

                // Static flag, reset for each roll and passed as the callback's last argument.
                CS_DiceParser.PhraseValidator.SuppressTotal = false;
                // Returns the previous roll's dice and rebuilds the pool lists, so the borrowing
                // below sees current counts.
                MoveEverythingBackToPool();

                // Cleared only after the return above, which iterates this list.
                RollingPool.Clear();
                // Starts true so the launch-and-settle loop runs at least once.
                bool _ReRoll = true;

                // Phrases are handled in order, so the dice of phrase i are contiguous in
                // RollingPool and carry DiceID i.
                for (int i = 0; i < _ParsedDice.Count; i++)
                {
                    // A phrase with no dice part adds no dice but still gets an entry in the
                    // results array built in ReturnResults.
                    if (!string.IsNullOrEmpty(_ParsedDice[i].ParametersDice))
                    {
                        // With NoPhysicalDice every phrase, even a plain d6, is rolled with a
                        // non-physical die whose side count is the phrase's Dice value.
                        if (_RollType != ENUM_RollPhysicalType.NoPhysicalDice)
                        {
                            // Dice is the side count: 1 is the coin, and 2, 3, 4, 6, 8, 10, 12, 20
                            // and 100 use their own pools and prefabs. Any other count, such as 7,
                            // falls to default and gets the non-physical prefab with
                            // NonPhysicalRollSides set to that count. The prefab used is the one
                            // at DiceModelID when that index is valid, otherwise element 0.
                            switch (_ParsedDice[i].Dice)
                            {
                                //Physical Dice - Rolling Pool
                                case 1: AddToRollingPool(_ParsedDice[i].Qty, i, CoinPool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableCoinPrefabs.Count - 1 ? AvailableCoinPrefabs[_ParsedDice[i].DiceModelID] : AvailableCoinPrefabs[0]), _ParsedDice[i]); break;
                                case 2: AddToRollingPool(_ParsedDice[i].Qty, i, D2Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD2Prefabs.Count - 1 ? AvailableD2Prefabs[_ParsedDice[i].DiceModelID] : AvailableD2Prefabs[0]), _ParsedDice[i]); break;
                                case 3: AddToRollingPool(_ParsedDice[i].Qty, i, D3Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD3Prefabs.Count - 1 ? AvailableD3Prefabs[_ParsedDice[i].DiceModelID] : AvailableD3Prefabs[0]), _ParsedDice[i]); break;
                                case 4: AddToRollingPool(_ParsedDice[i].Qty, i, D4Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD4Prefabs.Count - 1 ? AvailableD4Prefabs[_ParsedDice[i].DiceModelID] : AvailableD4Prefabs[0]), _ParsedDice[i]); break;
                                case 6: AddToRollingPool(_ParsedDice[i].Qty, i, D6Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD6Prefabs.Count - 1 ? AvailableD6Prefabs[_ParsedDice[i].DiceModelID] : AvailableD6Prefabs[0]), _ParsedDice[i]); break;
                                case 8: AddToRollingPool(_ParsedDice[i].Qty, i, D8Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD8Prefabs.Count - 1 ? AvailableD8Prefabs[_ParsedDice[i].DiceModelID] : AvailableD8Prefabs[0]), _ParsedDice[i]); break;
                                case 10: AddToRollingPool(_ParsedDice[i].Qty, i, D10Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD10Prefabs.Count - 1 ? AvailableD10Prefabs[_ParsedDice[i].DiceModelID] : AvailableD10Prefabs[0]), _ParsedDice[i]); break;
                                case 12: AddToRollingPool(_ParsedDice[i].Qty, i, D12Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD12Prefabs.Count - 1 ? AvailableD12Prefabs[_ParsedDice[i].DiceModelID] : AvailableD12Prefabs[0]), _ParsedDice[i]); break;
                                case 20: AddToRollingPool(_ParsedDice[i].Qty, i, D20Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD20Prefabs.Count - 1 ? AvailableD20Prefabs[_ParsedDice[i].DiceModelID] : AvailableD20Prefabs[0]), _ParsedDice[i]); break;

                                // D100Behaviour decides between one d100 die and a pair of dice
                                // per requested d100.
                                case 100:
                                    if (DS_RulesReferencesJSON.D100Behaviour == ENUM_d100Type.d100)
                                    {
                                        AddToRollingPool(_ParsedDice[i].Qty, i, D100Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD100Prefabs.Count - 1 ? AvailableD100Prefabs[_ParsedDice[i].DiceModelID] : AvailableD100Prefabs[0]), _ParsedDice[i]);
                                    }
                                    else
                                    {
                                        // Each requested d100 becomes a d10pc die immediately
                                        // followed by a d10 die, added one at a time so the pair
                                        // stays adjacent: 3d100 gives d10pc, d10, d10pc, d10,
                                        // d10pc, d10. ReturnResults and GetTheFullDisplay read
                                        // them as consecutive pairs.
                                        for (int _RollNum = 0; _RollNum < _ParsedDice[i].Qty; _RollNum++)
                                        {
                                            AddToRollingPool(1, i, D10pcPool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD10pcPrefabs.Count - 1 ? AvailableD10pcPrefabs[_ParsedDice[i].DiceModelID] : AvailableD10pcPrefabs[0]), _ParsedDice[i]);
                                            AddToRollingPool(1, i, D10Pool, (_ParsedDice[i].DiceModelID >= 0 && _ParsedDice[i].DiceModelID <= AvailableD10Prefabs.Count - 1 ? AvailableD10Prefabs[_ParsedDice[i].DiceModelID] : AvailableD10Prefabs[0]), _ParsedDice[i]);
                                        }
                                    }
                                    break;

                                //Non-Physical Dice - Rolling Pool
                                default: AddToRollingPool(_ParsedDice[i].Qty, i, NonPhysicalDicePool, NonPhysicalDicePrefab, _ParsedDice[i], _ParsedDice[i].Dice); break;
                            }
                        }
                        else
                        {
                            //Non-Physical Dice - Rolling Pool
                            AddToRollingPool(_ParsedDice[i].Qty, i, NonPhysicalDicePool, NonPhysicalDicePrefab, _ParsedDice[i], _ParsedDice[i].Dice);
                        }
                    }
                }

                // Each die's explode budget is copied from its phrase only on the first pass, so
                // re-rolls spend the budget instead of refilling it.
                bool _AssignedExplodeEachDice = false;

                // Each pass launches the dice marked ready, waits for them and reads results, then
                // marks exploding dice ready for the next pass.
                while (_ReRoll)
                {
                    // Passed to GenerateResults to say whether any physics settling must be waited
                    // for.
                    bool _HasPhysicalDiceLeftToRoll = false;
                    for (int i = 0; i < RollingPool.Count; i++)
                    {
                        if (!_AssignedExplodeEachDice) { RollingPool[i].DiceExplodedQty = _ParsedDice[RollingPool[i].DiceID].ExplodeQtyEachDice; }
                        // On the first pass every borrowed die is ready; on later passes only
                        // those marked by the explosion check.
                        if (RollingPool[i].ReadyToRoll)
                        {
                            // Physical dice carry NonPhysicalRollSides -1 from AddToRollingPool's
                            // default; non-physical ones skip the launch and only have their flags
                            // reset below.
                            if (RollingPool[i].NonPhysicalRollSides <= 0)
                            {
                                //Dice Roll Initial
                                _HasPhysicalDiceLeftToRoll = true;
                                // The ThrowIn and DropIn branches run the same steps; the two
                                // modes differ only inside GetStartingPosition.
                                if (RollThrowType == ENUM_RollThrowType.ThrowIn)
                                {
                                    // Integer Random.Range excludes its upper bound, so each angle
                                    // is between -360 and 359.
                                    RollingPool[i].transform.eulerAngles = new Vector3(UnityEngine.Random.Range(-360, 360), UnityEngine.Random.Range(-360, 360), UnityEngine.Random.Range(-360, 360));
                                    RollingPool[i].transform.position = GetStartingPosition(LeftWall, RightWall, TopWall, BottomWall);

                                    // Parked dice are kinematic, gravity-free and inactive; all
                                    // three must be undone before the force below has any effect.
                                    RollingPool[i].Rigidbody.isKinematic = false;
                                    RollingPool[i].Rigidbody.useGravity = true;
                                    RollingPool[i].gameObject.SetActive(true);

                                    //Add some force and torque to the dice so it has an initial roll forward
                                    RollingPool[i].Rigidbody.AddForce((Base.position - RollingPool[i].gameObject.transform.position).normalized * UnityEngine.Random.Range(80f, 150f));
                                    // The push runs from the start position toward Base.position
                                    // with a magnitude between 80 and 150, paired with the torque
                                    // from GetRandomTorque.
                                    RollingPool[i].Rigidbody.AddTorque(GetRandomTorque());
                                }
                                else if (RollThrowType == ENUM_RollThrowType.DropIn)
                                {
                                    RollingPool[i].transform.eulerAngles = new Vector3(UnityEngine.Random.Range(-360, 360), UnityEngine.Random.Range(-360, 360), UnityEngine.Random.Range(-360, 360));
                                    RollingPool[i].transform.position = GetStartingPosition(LeftWall, RightWall, TopWall, BottomWall);

                                    RollingPool[i].Rigidbody.isKinematic = false;
                                    RollingPool[i].Rigidbody.useGravity = true;
                                    RollingPool[i].gameObject.SetActive(true);

                                    //Add some force and torque to the dice so it has an initial roll forward
                                    RollingPool[i].Rigidbody.AddForce((Base.position - RollingPool[i].gameObject.transform.position).normalized * UnityEngine.Random.Range(80f, 150f));
                                    RollingPool[i].Rigidbody.AddTorque(GetRandomTorque());
                                }
                            }

                            // Cleared so the die is not launched again on the next pass unless the
                            // explosion check marks it; Result -1 marks it as not yet read.
                            RollingPool[i].ReadyToRoll = false;
                            RollingPool[i].Result = -1;
                            RollingPool[i].UseInResults = true;
                        }
                    }

                    // From here on the explode budgets are only spent. The GenerateResults call
                    // below runs with _TriggerFinished false: it waits for the dice to settle and
                    // reads each face, without building results or calling back.
                    _AssignedExplodeEachDice = true;

                    //Rolling dice - wait for them to settle and gather each dice result, then calculate exploding
                    yield return GenerateResults(_HasPhysicalDiceLeftToRoll, false, _ParsedDice, _Finished);

                    //Check for looping roll
                    _ReRoll = false;

                    int _ExplodeOn = -1;

                    // An explosion re-rolls the same die: its Result is reset to -1 and it is
                    // relaunched, so the earlier face is replaced rather than added.
                    for (int i = 0; i < RollingPool.Count; i++)
                    {
                        // The per-die budget is tested first; only when it does not apply is the
                        // phrase-wide budget on the parsed phrase tried.
                        _ExplodeOn = RollingPool[i].Result;
                        if (_ParsedDice[RollingPool[i].DiceID].DoExplodeEachDice && _ParsedDice[RollingPool[i].DiceID].ExplodeOn.Contains(_ExplodeOn) 
                            && RollingPool[i].DiceExplodedQty > 0 && !RollingPool[i].ReadyToRoll)
                        {
                            RollingPool[i].ReadyToRoll = true;
                            RollingPool[i].Result = -1;
                            RollingPool[i].UseInResults = true;
                            // Per-die budget: a budget of 2 lets one die re-roll up to twice on
                            // matching faces, independently of the other dice of its phrase.
                            RollingPool[i].DiceExplodedQty--;
                            _ReRoll = true;
                        }
                        else if (_ParsedDice[RollingPool[i].DiceID].DoExplodeAllDice && _ParsedDice[RollingPool[i].DiceID].ExplodeOn.Contains(_ExplodeOn) 
                            && _ParsedDice[RollingPool[i].DiceID].ExplodeQtyAllDice > 0 && !RollingPool[i].ReadyToRoll)
                        {
                            RollingPool[i].ReadyToRoll = true;
                            RollingPool[i].Result = -1;
                            RollingPool[i].UseInResults = true;
                            // This budget lives on the shared phrase object, so dice earlier in
                            // RollingPool use it up first: with a budget of 2 and three matching
                            // dice, only the first two re-roll this pass.
                            _ParsedDice[RollingPool[i].DiceID].ExplodeQtyAllDice--;
                            _ReRoll = true;
                        }
                    }

                    // On a re-roll the walls go back to their setup positions before the next
                    // launch. Otherwise the loop ends after one more GenerateResults with
                    // _TriggerFinished true, which skips the settle loop and produces the final
                    // results and callback; its one-second delay still applies if the last pass
                    // launched physical dice.
                    if (_ReRoll)
                    {
                        //Move walls back into their stating positions
                        LeftWall.position = new Vector3(TrayWallPositions[0].x, TrayWallPositions[0].y, TrayWallPositions[0].z);
                        RightWall.position = new Vector3(TrayWallPositions[1].x, TrayWallPositions[1].y, TrayWallPositions[1].z);
                        TopWall.position = new Vector3(TrayWallPositions[2].x, TrayWallPositions[2].y, TrayWallPositions[2].z);
                        BottomWall.position = new Vector3(TrayWallPositions[3].x, TrayWallPositions[3].y, TrayWallPositions[3].z);
                    }
                    else
                    {
                        //Obtaining results after looping roll is done
                        yield return GenerateResults(_HasPhysicalDiceLeftToRoll, true, _ParsedDice, _Finished);
                    }
                }

            }
            else { yield break; }
        }

        /// <summary>
        /// Determines either a random start, or a drop-in based off the size of the dice tray
        /// </summary>
        /// <param name="_LeftWall"></param>
        /// <param name="_RightWall"></param>
        /// <param name="_TopWall"></param>
        /// <param name="_BottomWall"></param>
        /// <returns></returns>
        private Vector3 GetStartingPosition(Transform _LeftWall, Transform _RightWall, Transform _TopWall, Transform _BottomWall)
        {
            // ThrowIn picks one of four walls and a point along it; DropIn picks a point inside
            // MinDropZone and MaxDropZone. Either way z is between -10 and -14, beyond the open
            // side of the walls with the default sizes.
            Vector3 _Result = new Vector3();

            // Integer Random.Range(1, 5) yields 1 to 4; a 4 reaches the default case, the bottom
            // wall.
            if (RollThrowType == ENUM_RollThrowType.ThrowIn)
            {
                //Randomly decide which wall it will be thrown in from
                //  1 = Left-Wall, 2 = Right-Wall, 3 = Top-Wall, 4 = Bottom-Wall
                int _SpawnLoc = UnityEngine.Random.Range(1, 5);

                //Determine where along that wall it will be thrown in from
                Vector2 _SpawnPos = new Vector2();
                switch (_SpawnLoc)
                {
                    // The walls are centred on the tray's axes, so a range of plus or minus half a
                    // wall's length covers its whole span; the 0.2 offset puts the die just
                    // outside the wall's centre line.
                    case 1: _SpawnPos = new Vector2(_LeftWall.position.x - 0.2f, UnityEngine.Random.Range((-_LeftWall.localScale.y / 2), (_LeftWall.localScale.y / 2))); break;
                    case 2: _SpawnPos = new Vector2(_RightWall.position.x + 0.2f, UnityEngine.Random.Range((-_RightWall.localScale.y / 2), (_RightWall.localScale.y / 2))); break;
                    case 3: _SpawnPos = new Vector2(UnityEngine.Random.Range((-_TopWall.localScale.x / 2), (_TopWall.localScale.x / 2)), _TopWall.position.y + 0.2f); break;
                    default: _SpawnPos = new Vector2(UnityEngine.Random.Range((-_BottomWall.localScale.x / 2), (_BottomWall.localScale.x / 2)), _BottomWall.position.y - 0.2f); break;
                }

                _Result = new Vector3(_SpawnPos.x, _SpawnPos.y, UnityEngine.Random.Range(-10f, -14f));
            }
            else if (RollThrowType == ENUM_RollThrowType.DropIn)
            {
                _Result = new Vector3(UnityEngine.Random.Range(MinDropZone.x, MaxDropZone.x), UnityEngine.Random.Range(MinDropZone.y, MaxDropZone.y), UnityEngine.Random.Range(-10f, -14f));
            }

            return _Result;
        }

        /// <summary>
        /// Used to determine the random torque that will occur for each dice rolled.
        /// </summary>
        /// <returns>A returned Vector3 for use in torqueing the dice</returns>
        private Vector3 GetRandomTorque()
        {
            // Each axis gets -1, 0 or 1 times a magnitude between 75 and 150, so a component is
            // either zero or 75 to 150 in either direction; all three are zero in one draw out of
            // 27, leaving only the linear push.
            return new Vector3(UnityEngine.Random.Range(-1, 2) * UnityEngine.Random.Range(75f, 150f), UnityEngine.Random.Range(-1, 2) * UnityEngine.Random.Range(75f, 150f), UnityEngine.Random.Range(-1, 2) * UnityEngine.Random.Range(75f, 150f));
        }

        /// <summary>
        /// Retrieves the quantity already available in the dice pool for the specified dice type (as well as number of sides).
        /// Then, addts to the rolling pool the rquired number of dice for use in the roll, and generates any extras required (if quanitty is less than what was required).        
        /// </summary>
        /// <param name="_Qty"></param>
        /// <param name="_ID"></param>
        /// <param name="_DicePool"></param>
        /// <param name="_DicePrefab"></param>
        /// <param name="_DiceToRoll"></param>
        private void AddToRollingPool(int _Qty, int _ID, List<CS_Dice> _DicePool, GameObject _DicePrefab, CS_DiceParser.PhraseValidator _DiceToRoll, int _OverrideNumberOfSides = -1)
        {
            // Moves _Qty dice from _DicePool into RollingPool and instantiates any shortfall: 5
            // requested with 3 pooled moves 3 and creates 2. Each die gets DiceID _ID, is marked
            // ready with Result -1, and takes NonPhysicalRollSides from _OverrideNumberOfSides,
            // whose default -1 marks a physical die. A _Qty of zero or less adds nothing.
            int _GenerateExtras = 0;
            if (_Qty > _DicePool.Count) { _GenerateExtras = Mathf.Abs(_Qty - _DicePool.Count); }

            CS_Dice _DiceInstance;
            // Enough pooled dice: take indices _Qty-1 down to 0.
            if (_GenerateExtras == 0)
            {
                // Counting down means RemoveAt never shifts an index still to be visited.
                for (int d = _Qty - 1; d >= 0; d--)
                {
                    _DicePool[d].gameObject.transform.SetParent(RollingPoolTransform);
                    _DicePool[d].DiceID = _ID;
                    _DicePool[d].ReadyToRoll = true;
                    _DicePool[d].Result = -1;
                    _DicePool[d].UseInResults = true;
                    _DicePool[d].NonPhysicalRollSides = _OverrideNumberOfSides;
                    // Coins get CoinMaterial; other dice get Materials[DiceMaterialID], or element
                    // 0 when the ID is out of range.
                    if (_DicePool[d].DiceType == ENUM_DiceType.Coin) { _DicePool[d].Renderer.material = CoinMaterial; }
                    else
                    {
                        if (_DiceToRoll.DiceMaterialID <= Materials.Length - 1 && _DiceToRoll.DiceMaterialID >= 0) { _DicePool[d].Renderer.material = Materials[_DiceToRoll.DiceMaterialID]; }
                        else { _DicePool[d].Renderer.material = Materials[0]; }
                    }

                    // Removing the die from the pool list stops a later phrase of the same type
                    // from borrowing it again.
                    RollingPool.Add(_DicePool[d]);
                    _DicePool.RemoveAt(d);
                }
            }
            else
            {
                // Shortfall: every pooled die is taken first, again counting down.
                for (int d = _DicePool.Count - 1; d >= 0; d--)
                {
                    _DicePool[d].gameObject.transform.SetParent(RollingPoolTransform);
                    _DicePool[d].DiceID = _ID;
                    _DicePool[d].ReadyToRoll = true;
                    _DicePool[d].Result = -1;
                    _DicePool[d].UseInResults = true;
                    _DicePool[d].NonPhysicalRollSides = _OverrideNumberOfSides;
                    if (_DicePool[d].DiceType == ENUM_DiceType.Coin) { _DicePool[d].Renderer.material = CoinMaterial; }
                    else
                    {
                        if (_DiceToRoll.DiceMaterialID <= Materials.Length - 1 && _DiceToRoll.DiceMaterialID >= 0) { _DicePool[d].Renderer.material = Materials[_DiceToRoll.DiceMaterialID]; }
                        else { _DicePool[d].Renderer.material = Materials[0]; }
                    }

                    RollingPool.Add(_DicePool[d]);
                    _DicePool.RemoveAt(d);
                }

                // New instances are parented under RollingPoolTransform and not added to
                // _DicePool; they join the pools only when MoveEverythingBackToPool reparents them
                // and CalculatePoolQtys rebuilds the lists.
                for (int e = 0; e < _GenerateExtras; e++)
                {
                    _DiceInstance = Instantiate(_DicePrefab, RollingPoolTransform).GetComponent<CS_Dice>();
                    _DiceInstance.DiceID = _ID;
                    _DiceInstance.ReadyToRoll = true;
                    _DiceInstance.Result = -1;
                    _DiceInstance.UseInResults = true;
                    _DiceInstance.NonPhysicalRollSides = _OverrideNumberOfSides;
                    if (_DiceInstance.DiceType == ENUM_DiceType.Coin) { _DiceInstance.Renderer.material = CoinMaterial; }
                    else
                    {
                        if (_DiceToRoll.DiceMaterialID <= Materials.Length - 1 && _DiceToRoll.DiceMaterialID >= 0) { _DiceInstance.Renderer.material = Materials[_DiceToRoll.DiceMaterialID]; }
                        else { _DiceInstance.Renderer.material = Materials[0]; }
                    }

                    RollingPool.Add(_DiceInstance);
                }
            }
        }

        /// <summary>
        /// Cycles until physical dice are rolling (or not), after which the results are obtained.<br></br>Also, checks to determine if the dice won't simply roll forever, in which case, the max timer kicks in and ends it.
        /// </summary>
        /// <param name="_HasPhysicalDiceLeftToRoll"></param>
        /// <param name="_TriggerFinished"></param>
        /// <param name="_ParsedDice"></param>
        /// <param name="_Finished"></param>
        /// <returns></returns>
        private IEnumerator GenerateResults(bool _HasPhysicalDiceLeftToRoll, bool _TriggerFinished, List<CS_DiceParser.PhraseValidator> _ParsedDice, UnityAction<string, string, CS_DiceParser.DiceResults[], bool> _Finished)
        {
            // Waits for physical dice to rest, freezing each as it sleeps, then calls
            // ReturnResults. A die past z 10 is relaunched, on up to five passes; once all are
            // asleep the walls are pushed out 0.5 and every physical die is unfrozen for a second
            // settle. MaxPhysicsSeconds ends the wait regardless, and with _TriggerFinished true
            // the settle loop is skipped. The opening one-second delay runs only when dice were
            // launched.
            if (_HasPhysicalDiceLeftToRoll) { yield return new WaitForSeconds(1); }

            bool _HasFinished = false;
            // Gains 0.5 at the top of each pass, so the first timeout check sees 1.0.
            float _SecondsWaited = 0.5f;

            // Makes the wall loosening happen only once per call.
            bool _WallsExtended = false;

            // Counts passes that had a relaunch, not relaunched dice: three dice relaunched in one
            // pass cost one.
            int _MaxResets = 5;
            bool _ResetThisTime = false;

            if (!_TriggerFinished)
            {
                while (!_HasFinished)
                {
                    // Both flags are recomputed each pass; _HasFinished stays true only if no
                    // inspected die is still awake.
                    _HasPhysicalDiceLeftToRoll = false;
                    _HasFinished = true;
                    _SecondsWaited += 0.5f;

                    _ResetThisTime = false;
                    // Kinematic dice are skipped, so dice frozen on an earlier pass are not
                    // checked again until the loosening step below unfreezes them.
                    foreach (CS_Dice _Dice in RollingPool.Where(x => !x.Rigidbody.isKinematic))
                    {
                        if (_Dice.NonPhysicalRollSides <= 0)
                        {
                            _HasPhysicalDiceLeftToRoll = true;

                            //Need to get to the sleep state to avoid issues with the results
                            if (_Dice.Rigidbody.IsSleeping())
                            {
                                // A sleeping die is frozen so its face stays fixed while the
                                // others settle.
                                _Dice.Rigidbody.isKinematic = true;
                                _Dice.Rigidbody.useGravity = false;
                            }
                            else
                            {
                                _HasFinished = false;
                                // A die past z 10 has left the tray area; while relaunches remain
                                // it is stopped and thrown again like a fresh launch. Once
                                // _MaxResets reaches 0 such a die is only waited on until the
                                // timeout.
                                if (_Dice.transform.position.z > 10 && _MaxResets > 0)
                                {
                                    //If the dice has moved too far along the z axis, reset and re-roll
                                    _Dice.Rigidbody.isKinematic = true;
                                    _Dice.Rigidbody.useGravity = false;
                                    _Dice.Rigidbody.velocity = new Vector3(0, 0, 0);
                                    _Dice.Rigidbody.angularVelocity = new Vector3(0, 0, 0);

                                    //Dice Roll Additional
                                    _Dice.transform.eulerAngles = new Vector3(UnityEngine.Random.Range(-360, 360), UnityEngine.Random.Range(-360, 360), UnityEngine.Random.Range(-360, 360));
                                    _Dice.transform.position = GetStartingPosition(LeftWall, RightWall, TopWall, BottomWall);

                                    //Add some force and torque to the dice so it has an initial roll forward
                                    _Dice.Rigidbody.isKinematic = false;
                                    _Dice.Rigidbody.useGravity = true;
                                    _Dice.gameObject.SetActive(true);

                                    _Dice.Rigidbody.AddForce((Base.position - _Dice.gameObject.transform.position).normalized * UnityEngine.Random.Range(80f, 150f));
                                    _Dice.Rigidbody.AddTorque(GetRandomTorque());

                                    // The timeout restarts after a relaunch so the relaunched die
                                    // gets the full MaxPhysicsSeconds.
                                    _SecondsWaited = 0.5f;
                                    _ResetThisTime = true;
                                }
                            }
                        }
                    }

                    if (_ResetThisTime) { _MaxResets--; }

                    //Loosen the walls and continue until we are satisified we got a read
                    if (_HasFinished && !_WallsExtended)
                    {
                        // Each wall moves 0.5 outward from its setup position: left toward -x,
                        // right +x, top +y, bottom -y.
                        LeftWall.position = new Vector3(TrayWallPositions[0].x - 0.5f, TrayWallPositions[0].y, TrayWallPositions[0].z);
                        RightWall.position = new Vector3(TrayWallPositions[1].x + 0.5f, TrayWallPositions[1].y, TrayWallPositions[1].z);
                        TopWall.position = new Vector3(TrayWallPositions[2].x, TrayWallPositions[2].y + 0.5f, TrayWallPositions[2].z);
                        BottomWall.position = new Vector3(TrayWallPositions[3].x, TrayWallPositions[3].y - 0.5f, TrayWallPositions[3].z);

                        //Re-enable physics on all physical dice so they settle against the loosened walls
                        for (int i = 0; i < RollingPool.Count; i++)
                        {
                            if (RollingPool[i].NonPhysicalRollSides <= 0)
                            {
                                RollingPool[i].Rigidbody.isKinematic = false;
                                RollingPool[i].Rigidbody.useGravity = true;
                            }
                        }

                        // Forces at least one more pass after the walls move, so every roll with
                        // physical dice settles twice.
                        _HasFinished = false;
                        _WallsExtended = true;
                    }

                    // Waits only while physical dice are still moving; with only non-physical dice
                    // the loop finishes its two passes without yielding.
                    if (!_HasFinished & _HasPhysicalDiceLeftToRoll) { yield return new WaitForSeconds(0.5f); }

                    //Here we're either waiting or have just finished - either way, are we finished yet?
                    if (!_HasFinished && _SecondsWaited >= MaxPhysicsSeconds)
                    {
                        //Nope, stop everything for safety's sake and finish anyways
                        foreach (CS_Dice _Dice in RollingPool)
                        {
                            // Freezes every physical die, even one still rolling, so results are
                            // read from wherever the dice lie.
                            if (_Dice.NonPhysicalRollSides <= 0)
                            {
                                _Dice.Rigidbody.isKinematic = true;
                                _Dice.Rigidbody.useGravity = false;
                            }
                        }

                        _HasFinished = true;
                    }
                }
            }

            // Either reads each die's face or, on the final pass, builds the results and calls
            // back.
            yield return ReturnResults(_TriggerFinished, _ParsedDice, _Finished);

            // Forces a full garbage collection after every pass, the final one included.
            System.GC.Collect();
        }

        /// <summary>
        /// If triggering finish, this gathers the entire results of the dice. Activated one last time when any looping dice have completed.
        /// </summary>
        /// <param name="_TriggerFinished"></param>
        /// <param name="_ParsedDice"></param>
        /// <param name="_Finished"></param>
        /// <returns></returns>
        private IEnumerator ReturnResults(bool _TriggerFinished, List<CS_DiceParser.PhraseValidator> _ParsedDice, UnityAction<string, string, CS_DiceParser.DiceResults[], bool> _Finished)
        {
            // Non-final passes ask every die, in order, for its result through GetResult and wait
            // for each in turn; the callback given is empty, and later code reads Result from the
            // dice. The final pass builds one DiceResults per phrase, marks dice dropped by keep
            // and remove rules, formats the text, returns the dice and invokes _Finished.
            if (!_TriggerFinished)
            {
                for (int i = 0; i < RollingPool.Count; i++) 
                {
                    // Under the d10pc000Is100 rule a d10pc die is followed by its d10 partner, as
                    // PerformDiceRoll adds them; both are read the same way, and the extra
                    // increment only steps past the partner.
                    if (RollingPool[i].DiceType == ENUM_DiceType.d10pc && DS_RulesReferencesJSON.D100Behaviour == ENUM_d100Type.d10pc000Is100)
                    {
                        yield return RollingPool[i].GetResult(_ => { });

                        //Iterate to the next dice and get it's results
                        i++;
                        yield return RollingPool[i].GetResult(_ => { });
                    }
                    else
                    {
                        yield return RollingPool[i].GetResult(_ => { });
                    }
                }
            }
            else
            {
                // Indexed by DiceID, one entry per phrase, including phrases that added no dice.
                CS_DiceParser.DiceResults[] _DiceResults = new CS_DiceParser.DiceResults[_ParsedDice.Count];
                for (int _PoolDiceID = 0; _PoolDiceID < _ParsedDice.Count; _PoolDiceID++)
                {
                    _DiceResults[_PoolDiceID] = new CS_DiceParser.DiceResults();

                    _DiceResults[_PoolDiceID].FullPhrase = _ParsedDice[_PoolDiceID].FullPhrase;
                    _DiceResults[_PoolDiceID].DicePhrase = _ParsedDice[_PoolDiceID].DicePhrase;
                    _DiceResults[_PoolDiceID].ModifierPhrase = _ParsedDice[_PoolDiceID].ParametersModifier;
                    _DiceResults[_PoolDiceID].Qty = _ParsedDice[_PoolDiceID].Qty;
                    _DiceResults[_PoolDiceID].PhraseOperator = _ParsedDice[_PoolDiceID].PhraseOperator;

                    //KeepHighest
                    if (_ParsedDice[_PoolDiceID].KeepHighest > 0)
                    {
                        // The phrase's dice are sorted by Result, highest first; the first
                        // KeepHighest stay and the rest are greyed out. Results 6, 2, 5, 1 with
                        // keep 2 leave 6 and 5. Ties keep RollingPool order because
                        // OrderByDescending is stable.
                        int _KeepHighest = _ParsedDice[_PoolDiceID].KeepHighest;
                        foreach (CS_Dice _PoolItem in RollingPool.Where(x => x.DiceID == _PoolDiceID).OrderByDescending(x => x.Result))
                        {
                            if (_KeepHighest <= 0) { _PoolItem.UseInResults = false; }
                            else { _KeepHighest--; }
                        }
                    }

                    //KeepLowest
                    if (_ParsedDice[_PoolDiceID].KeepLowest > 0)
                    {
                        // Same from the lowest upward: 6, 2, 5, 1 with keep 1 leaves only the 1.
                        int _KeepLowest = _ParsedDice[_PoolDiceID].KeepLowest;
                        foreach (CS_Dice _PoolItem in RollingPool.Where(x => x.DiceID == _PoolDiceID).OrderBy(x => x.Result))
                        {
                            if (_KeepLowest <= 0) { _PoolItem.UseInResults = false; }
                            else { _KeepLowest--; }
                        }
                    }

                    //RemoveHighest
                    if (_ParsedDice[_PoolDiceID].RemoveHighest > 0)
                    {
                        // Rules only clear UseInResults and never set it back, and each rule sorts
                        // all the phrase's dice, excluded ones too. Keep highest 3 then remove
                        // lowest 1 on 6, 2, 5, 1 excludes the 1 twice, so three dice still count.
                        int _RemoveHighest = _ParsedDice[_PoolDiceID].RemoveHighest;
                        foreach (CS_Dice _PoolItem in RollingPool.Where(x => x.DiceID == _PoolDiceID).OrderByDescending(x => x.Result))
                        {
                            if (_RemoveHighest > 0)
                            {
                                _PoolItem.UseInResults = false;
                                _RemoveHighest--;
                            }
                        }
                    }

                    //RemoveLowest
                    if (_ParsedDice[_PoolDiceID].RemoveLowest > 0)
                    {
                        int _RemoveLowest = _ParsedDice[_PoolDiceID].RemoveLowest;
                        foreach (CS_Dice _PoolItem in RollingPool.Where(x => x.DiceID == _PoolDiceID).OrderBy(x => x.Result))
                        {
                            if (_RemoveLowest > 0)
                            {
                                _PoolItem.UseInResults = false;
                                _RemoveLowest--;
                            }
                        }
                    }
                }

                // The text is built before MoveEverythingBackToPool, which resets every die's
                // Result to -1 and UseInResults to true.
                StringBuilder _RollResultString = new StringBuilder();
                GetTheFullDisplay(_RollResultString, _DiceResults);
                MoveEverythingBackToPool();
                // Cleared before the callback, so the callback itself can start another roll.
                RollIngInProgress = false;

                // _ParsedDice has at least one entry here because PerformDiceRoll only proceeds
                // when the parse is non-empty.
                _Finished?.Invoke(_ParsedDice[0].ParametersDice, _RollResultString.ToString(), _DiceResults, CS_DiceParser.PhraseValidator.SuppressTotal);
            }
        }

        /// <summary>
        /// Combiles the entire results of the roll (and this includes totals amounts per specific roll with it's modifier)
        /// </summary>
        /// <param name="_RollResultString"></param>
        /// <param name="_DiceResults"></param>
        private void GetTheFullDisplay(StringBuilder _RollResultString, CS_DiceParser.DiceResults[] _DiceResults)
        {
            // Walks RollingPool once and depends on each phrase's dice being contiguous. It
            // appends every face, grey when excluded, and totals the included faces per phrase; at
            // a phrase's last die the total is stored and, when there are several phrases, a
            // header line with that total is inserted ahead of the phrase's faces.
            int[] d100Results = new int[2];
            int _FaceValue;
            // Starts at -1 so the first die opens a new group.
            int _DiceResultsID = -1;
            int _Total = 0;
            bool _Combine = false;
            string _FullResultForFirstPhrase = "";

            DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData _DrawRollFace;

            int _FacesToDiceResultID = 0;
            for (int poolItem = 0; poolItem < RollingPool.Count; poolItem++)
            {
                if (_DiceResultsID != RollingPool[poolItem].DiceID)
                {
                    _Total = 0;
                    _Combine = false;
                    _DiceResultsID = RollingPool[poolItem].DiceID;
                    // Records where this phrase's text begins so its header can be inserted in
                    // front of its faces.
                    _FacesToDiceResultID = _RollResultString.Length;
                }

                // A d10pc die and the d10 after it make one d100 value and one displayed face; the
                // loop index skips the partner. Pairs (0, 10) give 100, (a, 10) give a, and any
                // other (a, b) gives a + b.
                if (RollingPool[poolItem].DiceType == ENUM_DiceType.d10pc && DS_RulesReferencesJSON.D100Behaviour == ENUM_d100Type.d10pc000Is100)
                {
                    //2 dice actually rolled (since we use d10pc dice, which are 0-9). Store the results of the 1st one, skip to the next and store the results of that one too
                    d100Results[0] = RollingPool[poolItem].Result;
                    poolItem++;
                    d100Results[1] = RollingPool[poolItem].Result;

                    //Now determine the final results for the d100
                    if (d100Results[0] == 0 && d100Results[1] == 10) { _FaceValue = 100; }
                    else if (d100Results[1] == 10) { _FaceValue = d100Results[0]; }
                    else { _FaceValue = d100Results[0] + d100Results[1]; }
                }
                else
                {
                    //Assign the value in a nomral/single roll scenario
                    _FaceValue = RollingPool[poolItem].Result;
                }

                // Excluded dice still appear in the text but add nothing to the total.
                if (RollingPool[poolItem].UseInResults) { _Total += _FaceValue; }
                // Every die of the phrase writes this, so the last one's type is the one kept.
                _DiceResults[_DiceResultsID].DiceType = CS_Dice.GetActualDiceType(RollingPool[poolItem].DiceType);

                // Last die of this phrase: either the pool ends here or the next die has another
                // DiceID.
                if (poolItem == RollingPool.Count - 1 || !(RollingPool[poolItem + 1].DiceID == _DiceResultsID))
                {
                    _DiceResults[_DiceResultsID].Results = _Total;
                    CS_DiceParser _DiceParser = new CS_DiceParser();
                    if (!string.IsNullOrEmpty(_DiceResults[_DiceResultsID].ModifierPhrase))
                    {
                        string _ModifierPhrasePortion;
                        // With a modifier the text reads total, modifier, equals, then the
                        // parser's value for the joined string: a total of 12 with "+3" gives
                        // "12+3 = " followed by what GetRollResults returns for "12+3".
                        _FullResultForFirstPhrase = string.Format("{0}{1} = {2}", _DiceResults[_DiceResultsID].Results, _DiceResults[_DiceResultsID].ModifierPhrase, _DiceParser.GetRollResults(_DiceResults[_DiceResultsID].Results + _DiceResults[_DiceResultsID].ModifierPhrase, out _ModifierPhrasePortion));
                    }
                    else
                    {
                        // Without a modifier the header text is only " = " and the total.
                        _FullResultForFirstPhrase = string.Format(" = {0}", _DiceResults[_DiceResultsID].Results);
                    }
                    // _Combine is cleared on each phrase's first die and set only on its last, so
                    // the header is inserted once per phrase and only when there is more than one
                    // phrase.
                    _Combine = _DiceResults.Length > 1;
                }

                // Looks up a named face for this dice type and value; a face whose name differs
                // from the number is shown as "name (value)".
                _DrawRollFace = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.GetDrawRollFace(null, CS_Dice.GetDiceName(_DiceResults[_DiceResultsID].DiceType), _FaceValue);
                if (RollingPool[poolItem].UseInResults) { _RollResultString.Append(_DrawRollFace != null && _DrawRollFace.FaceName != _FaceValue.ToString() ? string.Format("{0} ({1})", _DrawRollFace.FaceName, _DrawRollFace.FaceValue) : _FaceValue.ToString()); }
                else { _RollResultString.AppendFormat("<color=grey>{0}</color>", _DrawRollFace != null && _DrawRollFace.FaceName != _FaceValue.ToString() ? string.Format("{0} ({1})", _DrawRollFace.FaceName, _DrawRollFace.FaceValue) : _FaceValue.ToString()); }

                // Inserted at the phrase's recorded start index, so the header appears before the
                // faces already appended for it.
                if (_Combine) { _RollResultString.Insert(_FacesToDiceResultID, string.Format("<u>Total ({0}) : {1}</u><br>", _DiceResults[_DiceResultsID].FullPhrase, _FullResultForFirstPhrase)); }

                // Faces within a phrase are separated by a comma and two spaces; after a phrase's
                // last die, when there are several phrases, two line breaks separate it from the
                // next.
                if (RollingPool.Count > poolItem + 1 && !_Combine) { _RollResultString.Append(",  "); }
                else if (RollingPool.Count > poolItem + 1 & _Combine ) { _RollResultString.Append("<br><br>"); }
            }
        }

        /// <summary>
        /// Gets the header for the results based off of the results combined with any results similarities (such as X upward of d12s added together)
        /// </summary>
        /// <param name="_DiceResults"></param>
        /// <param name="_DisplayTotals"></param>
        /// <param name="_RollFullRolls"></param>
        /// <param name="_Totals"></param>
        public void GetDisplayResultsHeader(CS_DiceParser.DiceResults[] _DiceResults, bool _DisplayTotals, out string _RollFullRolls, out int _Totals)
        {
            // Evaluates each phrase's result plus its modifier with CS_UtilitiesMathParser, floors
            // it, and folds it into one running total strictly left to right using the phrase's
            // operator, with no precedence. Phrases 7, +3 and *2 give ((0 + 7) + 3) * 2 = 20. The
            // total starts at 0, so a leading '-' negates the first value and a leading '*' gives
            // 0.
            _Totals = 0;
            StringBuilder _FullRollPhrase = new StringBuilder();
            CS_UtilitiesMathParser _MathParser = new CS_UtilitiesMathParser();
            // Division is integer division, truncating toward zero, so -7 / 2 gives -3; a zero
            // divisor sets the total to 0 instead of throwing.
            for (int rollPhrase = 0; rollPhrase < _DiceResults.Length; rollPhrase++)
            {
                //Totals Calculations
                int results = Convert.ToInt32(Math.Floor(_MathParser.Parse(_DiceResults[rollPhrase].Results.ToString() + _DiceResults[rollPhrase].ModifierPhrase, true)));

                //Handle the operators
                if (_DiceResults[rollPhrase].PhraseOperator == '-') { _Totals -= results; }
                else if (_DiceResults[rollPhrase].PhraseOperator == '*') { _Totals *= results; }
                else if (_DiceResults[rollPhrase].PhraseOperator == '/') { _Totals = results == 0 ? 0 : Mathf.FloorToInt(_Totals / results); }
                else { _Totals += results; }

                //Add Roll Phrase - e.g. +(1d4+1)
                _FullRollPhrase.Append("(");
                // Coin and d2 phrases are displayed with every "d1" in the phrase replaced by
                // "d2".
                if (_DiceResults[rollPhrase].DiceType == ENUM_DiceType.Coin || _DiceResults[rollPhrase].DiceType == ENUM_DiceType.d2) { _FullRollPhrase.Append(_DiceResults[rollPhrase].FullPhrase.Replace("d1", "d2")); }
                else { _FullRollPhrase.Append(_DiceResults[rollPhrase].FullPhrase); }
                _FullRollPhrase.Append(")");

                // The next phrase's operator goes between the two phrases, so the first phrase's
                // own operator never appears in the text.
                if (_DiceResults.Length > rollPhrase + 1)
                {
                    //Add the operator if there is on - e.g. (1d6) +
                    _FullRollPhrase.Append(_DiceResults[rollPhrase + 1].PhraseOperator);
                }
            }

            // With _DisplayTotals the heading includes the total; otherwise it shows only the
            // combined phrase.
            _RollFullRolls = _DisplayTotals ?
                    string.Format("<style=GMGold>Total Rolled <b>{0}</b><br><color=yellow><size=36><u>{1}</u></size></color></style>", _FullRollPhrase, _Totals) :
                    string.Format("<style=GMGold>Rolled <b>{0}</b></style>", _FullRollPhrase);
        }
    }
}
