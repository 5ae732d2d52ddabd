/*
 * Fills a garage screen with the stats of the player's cars: it takes the cars from SpawnManager,
 * copies them into CurrentCarList and draws the selected car's level stats as fill bars and text.
 * Init runs in OnEnable, which comes before Start, and runs again in Start's coroutine once
 * GameDataManager reports the car data as loaded, so the screen is rebuilt with the loaded cars.
 * GameDataManager's OnRefreshUi event redraws the screen while the object is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MultiplayerGarage : MonoBehaviour
{
    #region VARIABLES   
    [SerializeField] private Car car;
    [SerializeField] private List<Car> CurrentCarList = new List<Car>();
    [SerializeField] private Car[] OwnedCars;
    [SerializeField] private CarClass carClass;

    [Header("Garage Related")]
    private int selectedCarNum;
    private int SelectedClassOption;
    private CarStats carstat;

    [Header("Garage UI")]
    [SerializeField] private Image G_CarImage;
    [SerializeField] private Image G_topSpeed;
    [SerializeField] private Image G_acceleration;
    [SerializeField] private Image G_handeling;
    [SerializeField] private Image G_durability;
    [SerializeField] private TextMeshProUGUI t_Speed;
    [SerializeField] private TextMeshProUGUI t_Acceleration;
    [SerializeField] private TextMeshProUGUI t_Durability;
    [SerializeField] private TextMeshProUGUI t_Handeling;

    private SpawnManager spawnManager;
    bool initial;
    /// <summary>
    /// These are the stat values that fill a bar completely; StatFill divides each car stat by
    /// them.
    /// </summary>
    readonly float maxSpeed = 28.13f;
    readonly float maxAcceleration = 5f;
    readonly float maxDurability = 90f;
    readonly float maxHandling = 50f;

    #endregion

    #region MAIN_METHODS
    private void OnEnable()
    {
        GameDataManager.instance.OnRefreshUi += RefreshCanvas;
        spawnManager = SpawnManager.Instance;

        if (spawnManager == null)
        {
            spawnManager = FindAnyObjectByType<SpawnManager>();
            if (spawnManager == null)
            {
                return;
            }
        }

        Init(true);
    }
    void Start()
    {
        StartCoroutine(InitializeGarage());
    }
    private IEnumerator InitializeGarage()
    {
        GameDataManager.instance.PlayerDataUpdate();
        GameDataManager.instance.GetToken();
        GameDataManager.instance.CarAsNFTGarage();
        yield return new WaitUntil(() => GameDataManager.instance.CarDataLoaded);
        Init(true);
        GarageStatsUpdate(selectedCarNum); // Ensure stats update after cars are loaded
    }

    #endregion

    #region OTHER_METHODS
    private void Init(bool Initial)
    {
        initial = Initial;
        // Clearing first keeps repeated Init calls from adding the same cars twice.
        CurrentCarList.Clear();
        OwnedCars = spawnManager.GetPlayerCars(false);
        UpdateCarList();
        RefreshCanvas(); // Ensure canvas refreshes after cars are loaded
    }

    private void RefreshCanvas()
    {
        UpdateCarInfo();
    }

    private void UpdateCarList()
    {
        // With no owned cars the list stays empty, and Init's RefreshCanvas then blanks the stats.
        if (OwnedCars.Length != 0)
        {
            AddOwnedCars();
        }
    }

    void AddOwnedCars()
    {
        foreach (var item in OwnedCars)
        {
            CurrentCarList.Add(item);
        }
        UpdateCarInfo();
    }

    void UpdateCarInfo()
    {
        if (CurrentCarList.Count > 0)
        {
            G_CarImage.color = Color.white;
            GarageStatsUpdate(selectedCarNum);
        }
        else
        {
            // For an empty list the bars go to zero, the texts show dashes and the car image is
            // tinted black.
            CarStatsAtZero();
            G_CarImage.color = Color.black;
            Debug.Log("Nothing To Show");
        }
    }

    void CarStatsAtZero()
    {
        t_Speed.text = "--"; t_Durability.text = "--"; t_Handeling.text = "--"; t_Acceleration.text = "--";
        G_topSpeed.fillAmount = 0; G_acceleration.fillAmount = 0; G_handeling.fillAmount = 0; G_durability.fillAmount = 0;
    }

    /// <summary>
    /// The stat's share of a full bar, e.g. 14.065 of 28.13 gives 0.5.
    /// </summary>
    float StatFill(float Max, float Current)
    {
        // Unity's Image clamps fillAmount to the range 0 to 1, so a stat above its maximum shows a
        // full bar.
        return Current / Max;
    }

    void GarageStatsUpdate(int i)
    {
        if (CurrentCarList.Count < 1)
        {
            Debug.Log("No cars in CurrentCarList.");
            return;
        }

        // Deselect all cars first
        foreach (var c in CurrentCarList)
        {
            // After this loop and the next line, exactly one car in the list is flagged as
            // selected.
            c.SelectedCar = false;
        }

        // Select the correct car
        CurrentCarList[i].SelectedCar = true;
        // The index must lie within the list; callers pass selectedCarNum, which stays at its
        // default of 0, so the first car is shown.
        car = CurrentCarList[i];

        // Stats come from the holder's per-level table, indexed by the car's current level.
        carstat = car.carstatsHolder.level[car.CarLevel];

        G_CarImage.sprite = car.carIcon;

        G_topSpeed.fillAmount = StatFill(maxSpeed, carstat.topSpeed);
        G_acceleration.fillAmount = StatFill(maxAcceleration, carstat.accleration);
        G_handeling.fillAmount = StatFill(maxHandling, carstat.handling);
        G_durability.fillAmount = StatFill(maxDurability, carstat.maxHealth);

        // Convert back to km/h for display
        int speedKmph = Mathf.RoundToInt(carstat.topSpeed * 7.2f);
        // A top speed of 28.13, the bar's maximum, gives 28.13 x 7.2 = 202.5, which rounds to 203.
        t_Speed.text = speedKmph.ToString();

        t_Durability.text = carstat.maxHealth.ToString();
        t_Handeling.text = carstat.handling.ToString();

        // Acceleration is multiplied by twice the speed factor, so the maximum of 5 shows 5 x 7.2
        // x 2 = 72.
        int accelKmph = Mathf.RoundToInt(carstat.accleration * 7.2f * 2);
        t_Acceleration.text = accelKmph.ToString();

    }

    private void OnDisable()
    {
        // This matches the subscription in OnEnable, so a re-enabled garage is not subscribed
        // twice.
        GameDataManager.instance.OnRefreshUi -= RefreshCanvas;
    }

    private void Update()
    {
        
    }
    #endregion
}
