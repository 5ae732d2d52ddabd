using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the game's car assets and picks the ones the player owns.
/// </summary>
public class SpawnManager : MonoBehaviour
{
    #region VARIABLES
    public static SpawnManager Instance;
    [SerializeField] private Car[] cars;
    #endregion

    #region MAIN_METHODS
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region OTHER_METHODS
    /// <summary>
    /// All cars, or with allCars false only those that GameDataManager says the player owns, each
    /// set to its owned level.
    /// </summary>
    public Car[] GetPlayerCars(bool allCars)
    {
        if (allCars)
        {
            return cars;
        }
        List<Car> owned = new List<Car>();
        foreach (Car car in cars)
        {
            OwnedCar ownedCar = Array.Find(GameDataManager.instance.OwnedCars.cars, c => c.name == car.name);
            if (ownedCar != null)
            {
                car.CarLevel = ownedCar.level;
                owned.Add(car);
            }
        }
        return owned.ToArray();
    }
    #endregion
}
