/*
 * Holds the game's fixed tables as inspector-editable fields on a singleton: the cars with their
 * unlock, full-upgrade and per-level upgrade prices and base stats, the match levels with their
 * matches, and the daily and achievement missions. newCar builds each car's five upgrade price
 * levels from one price type. XGlobal reads these tables through the static instance, so they
 * can't be read before Awake sets it.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's data: cars, prices, upgrades, match levels and missions.
public class XGameConfigs : MonoBehaviour {
    public static XGameConfigs instance;

    public enum CarRange {None, A, B, C}
    public enum MatchType {Race, Elimination, TestDrive}
    /// <summary>
    /// DailyGift and Money carry a price of 0 in the car table: Storm GT comes as the login reward,
    /// and Phantom's unlock price is 0 Money.
    /// </summary>
    public enum PriceType {Gold, Diamond, Money, DailyGift}
    public enum MissionType {TotalCar, TotalStar, TotalMatch, UpgradeCar}

    [System.Serializable]
    public class CarPrice {
        public PriceType priceType;
        public int price;
    }

    // one upgrade level's price of each stat
    [System.Serializable]
    public class Price {
        public PriceType priceType;
        public int topSpeed, acc, nosSpeed, handle;
    }

    [System.Serializable]
    public class Car {
        public string name;
        public CarRange carRangeId;
        public CarPrice unlockPrice;
        public CarPrice fullUpgradePrice;
        public Price[] upgradePrices;
        // km/h, seconds 0-100 km/h, km/h, grip
        public float topSpeed, acc, nosSpeed, handle;
        public GameObject standard;
        public Texture bodyNormalTex, bodyDecalTex, bodyDecalTex2;
        public Color decalColor = Color.white, decalColor2 = Color.white;
    }

    [System.Serializable]
    public class Match {
        public MatchType type;
        public int lap = 2;
        public string scene;
        /// <summary>
        /// The default of -1 ties the match to no single car; otherwise the value is an index into
        /// cars, so 4 is Phantom, 2 is Blade and 5 is Thunder.
        /// </summary>
        public int needCarIdx = -1;
        public CarRange needCarRange;
        public string newRankTag;
    }

    [System.Serializable]
    public class MatchLevel {
        public Match[] matches;
        /// <summary>
        /// saleCarName names an entry of cars by its name field.
        /// </summary>
        public string saleCarName;
    }

    [System.Serializable]
    public class Mission {
        public MissionType type;
        /// <summary>
        /// target is the progress a mission needs before it counts as done.
        /// </summary>
        public int target;
    }

    public float maxTopSpeed = 300f, maxAcc = 2.5f, maxNosSpeed = 360f, maxHandle = 10f;
    /// <summary>
    /// acc's per-level figure is negative because acc counts seconds, where less is quicker.
    /// </summary>
    public float topSpeedPerLevel = 5f, accPerLevel = -0.25f, nosSpeedPerLevel = 5f, handlePerLevel = 0.5f;

    /// <summary>
    /// Order matters: other code refers to cars by index, as needCarIdx does and as the login
    /// reward's index 3 does for Storm GT.
    /// </summary>
    public List<Car> cars = new List<Car> {
        newCar("Falcon", CarRange.A, PriceType.Gold, 5000, PriceType.Gold, 20000, PriceType.Gold, 180f, 6.5f, 220f, 5f),
        newCar("Vortex", CarRange.A, PriceType.Gold, 20000, PriceType.Gold, 40000, PriceType.Gold, 195f, 6f, 235f, 5.5f),
        newCar("Blade", CarRange.B, PriceType.Diamond, 150, PriceType.Diamond, 120, PriceType.Gold, 215f, 5.5f, 255f, 6f),
        newCar("Storm GT", CarRange.B, PriceType.DailyGift, 0, PriceType.Diamond, 150, PriceType.Gold, 225f, 5f, 265f, 6.5f),
        newCar("Phantom", CarRange.C, PriceType.Money, 0, PriceType.Diamond, 250, PriceType.Diamond, 245f, 4.5f, 290f, 7f),
        newCar("Thunder", CarRange.C, PriceType.Diamond, 100, PriceType.Diamond, 300, PriceType.Diamond, 255f, 4f, 300f, 7.5f),
    };

    public MatchLevel[] matchLevels = {
        new MatchLevel {saleCarName = "Blade", matches = new[] {
            new Match {type = MatchType.Race, lap = 2, scene = "LV1_01_City", newRankTag = "rank_1_1"},
            new Match {type = MatchType.Elimination, lap = 3, scene = "LV1_02_Desert", needCarRange = CarRange.A, newRankTag = "rank_1_2"},
            new Match {type = MatchType.TestDrive, lap = 1, scene = "LV1_03_Snow", needCarIdx = 4, newRankTag = "rank_1_3"},
        }},
        new MatchLevel {saleCarName = "Thunder", matches = new[] {
            new Match {type = MatchType.Race, lap = 2, scene = "LV2_01_Canyon", needCarRange = CarRange.B, newRankTag = "rank_2_1"},
            new Match {type = MatchType.Elimination, lap = 3, scene = "LV2_02_Harbor", needCarIdx = 2, newRankTag = "rank_2_2"},
            new Match {type = MatchType.TestDrive, lap = 1, scene = "LV2_03_Forest", needCarIdx = 5, newRankTag = "rank_2_3"},
        }},
        new MatchLevel {saleCarName = "Phantom", matches = new[] {
            new Match {type = MatchType.Race, lap = 3, scene = "LV3_01_Night", needCarRange = CarRange.C, newRankTag = "rank_3_1"},
            new Match {type = MatchType.Elimination, lap = 3, scene = "LV3_02_Bridge", needCarRange = CarRange.C, newRankTag = "rank_3_2"},
        }},
    };

    /// <summary>
    /// Progress is looked up by mission type, content kind and position in this array, so an
    /// entry's place in the array is part of its key.
    /// </summary>
    public Mission[] dailyMissions = {
        new Mission {type = MissionType.UpgradeCar, target = 1},
        new Mission {type = MissionType.TotalMatch, target = 3},
    };

    public Mission[] achieveMissions = {
        new Mission {type = MissionType.TotalCar, target = 3},
        new Mission {type = MissionType.TotalStar, target = 10},
        new Mission {type = MissionType.TotalMatch, target = 10},
    };

    void Awake() {
        instance = this;
    }

    // five upgrade levels, each dearer than the last
    static Car newCar(string name, CarRange range, PriceType unlockType, int unlockPrice, PriceType fullType, int fullPrice,
                      PriceType upgradeType, float topSpeed, float acc, float nosSpeed, float handle) {
        // Gold upgrades step by 1000 and any other type by 10. For Gold, level 0 costs 1000 top
        // speed, 1000 acc, 2000 nitro and 500 handling, and level 4 costs 5000, 5000, 6000 and
        // 2500. For Diamond, the integer halving gives handling prices of 5 and then 10.
        int step = upgradeType == PriceType.Gold ? 1000 : 10;
        Price[] upgradePrices = new Price[5];
        for (int i = 0; i < upgradePrices.Length; i++) {
            upgradePrices[i] = new Price {priceType = upgradeType, topSpeed = step * (i + 1), acc = step * (i + 1),
                nosSpeed = step * (i + 2), handle = step * (i + 1) / 2};
        }
        return new Car {name = name, carRangeId = range, unlockPrice = new CarPrice {priceType = unlockType, price = unlockPrice},
            fullUpgradePrice = new CarPrice {priceType = fullType, price = fullPrice}, upgradePrices = upgradePrices,
            topSpeed = topSpeed, acc = acc, nosSpeed = nosSpeed, handle = handle};
    }
}
