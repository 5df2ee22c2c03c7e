/*
 * Exercises pickups, power-up timing, weapons, destructible props, thrown hazards and traffic in a
 * scene built by hand. Run sets up FX, light and time control, the HUD with its coin counter and
 * blinger, the pickup pool and the player's car. Most roots stay inactive until their children and
 * fields exist, and one engine step then runs their start-up. Collisions arrive by
 * SendMessage("OnTriggerEnter", collider), and time passes by EngineLoop.Step counts, with the
 * power-up timings reading 60 steps as a second. GameManager.gameStarted and the static handlers
 * set by the longer tests are restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// J9 pickups, J10 weapons and hazards, J11 traffic. Physics is not simulated: the tests call
// OnTriggerEnter as the physics engine would, and move bodies where the simulation would have taken them.
public class PickupTests : GameTest
{
    // A child at a path below root, its parts made as needed, with the components asked for.
    static GameObject Part(GameObject root, string path, params Type[] components)
    {
        // Missing children are created along the path with SetParent(false). The listed components
        // are then added to the last node even if it already existed, so each caller passes
        // component types only when it first creates a path.
        Transform t = root.transform;
        foreach (string name in path.Split('/'))
        {
            Transform next = t.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                next.SetParent(t, false);
            }
            t = next;
        }
        foreach (Type c in components) t.gameObject.AddComponent(c);
        return t.gameObject;
    }

    static int Layer(string name) { return LayerMask.NameToLayer(name); }

    /// <summary>
    /// The one effect prefab starts with this colour, so a later test can check that played effects
    /// keep it.
    /// </summary>
    static readonly Color EffectColor = new Color(0.6f, 0.4f, 0.2f);

    // The run as the game scene holds it: FX pools, light and time control, the HUD with its coin counter and
    // blinger, the pickup pool, and the player's car as GameManager holds it (the managers' own start-up is J2's).
    static Vehicle Run()
    {
        new GameObject("Global").AddComponent<Global>();
        GameData.Load();
        GameData.ResetSessionStats();

        // The FX manager stays inactive while its fields are filled, so its start-up sees every
        // pool set.
        var fxObject = new GameObject("FXManager");
        fxObject.SetActive(false);
        var fx = fxObject.AddComponent<FXManager>();
        var effect = new GameObject("Effect", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        effect.SetActive(false);
        ParticleSystem.MainModule main = effect.GetComponent<ParticleSystem>().main;
        main.startColor = EffectColor;
        foreach (FieldInfo f in typeof(FXManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
            f.SetValue(fx, f.FieldType == typeof(int) ? (object)1 : effect);
        fxObject.SetActive(true);
        // The Light and Animator are added first, as HeartBeatLightController finds them on the
        // same object.
        new GameObject("Light", typeof(Light), typeof(Animator)).AddComponent<HeartBeatLightController>();
        new GameObject("TimeScale").AddComponent<TimeScaleController>();

        GameObject hud = new GameObject("HUD");
        hud.SetActive(false);
        // Adding Canvas gives the HUD a RectTransform, because Canvas requires one, so the cast to
        // RectTransform that follows holds. Its 800 by 480 size sets the canvas centre that coin
        // positions are measured from.
        hud.AddComponent<Canvas>();
        ((RectTransform)hud.transform).sizeDelta = new Vector2(800, 480);
        hud.AddComponent<HUDManager>();
        Part(hud, "StartScreen");
        Part(hud, "EndScreenFade");
        GameObject common = Part(hud, "Common");
        Part(common, "DriverDistance", typeof(Text));
        Part(common, "Distance", typeof(Text));
        // The counter sits up and to the left of the centre, at (-350, 200), which is where flying
        // coins head.
        Part(common, "CoinRoot", typeof(Animator)).transform.localPosition = new Vector3(-350, 200, 0);
        Part(common, "CoinRoot/Coin/Text", typeof(Text));
        Part(common, "CoinRoot/CoinGlow");
        Part(common, "CrashEffectUI", typeof(RectTransform));
        Part(common, "CrashEffectUI/TimerUI/Timer", typeof(Image));
        Part(common, "CrashEffectUI/EffectIcon", typeof(Image));
        Part(common, "CrashEffectName", typeof(Animator));
        Part(common, "CrashEffectName/Text", typeof(Text));
        Part(common, "Feedback", typeof(Animator));
        Part(common, "Feedback/Text", typeof(Text));
        // CommonScreen is added after all the parts it looks up exist.
        common.AddComponent<CommonScreen>();
        var blingCoin = new GameObject("BlingCoin", typeof(BlingCoin));
        blingCoin.SetActive(false);
        // The bling coin template is inactive. Linear curves from 0 to 1 make the coins' flight
        // plain to check.
        var blinger = Part(hud, "Blinger").AddComponent<CoinBlinger>();
        blinger.blingCoin = blingCoin;
        blinger.motionCurveA = blinger.motionCurveB = AnimationCurve.Linear(0, 0, 1, 1);
        hud.SetActive(true);

        // The pickup prefabs, in PickupType order; the theme's coin comes from the resources
        var prefabs = new List<GameObject>();
        // One prefab is made per PickupType value in declaration order, so a prefab's list index
        // equals (int)type. Spawn, the weight counts and prefabs[0] and [1] rely on that.
        foreach (PickupManager.PickupType type in Enum.GetValues(typeof(PickupManager.PickupType)))
        {
            var prefab = new GameObject(type.ToString());
            prefab.SetActive(false);
            // Coins get CoinPickup, crash effects get CrashEffectPickup, and every other type gets
            // the base Pickup.
            Pickup pickup = type == PickupManager.PickupType.CoinPickup ? prefab.AddComponent<CoinPickup>()
                : type == PickupManager.PickupType.CrashEffectPickup ? prefab.AddComponent<CrashEffectPickup>() : prefab.AddComponent<Pickup>();
            pickup.abilityType = PickupManager.vehicleAbilityByPickupType[(int)type];
            // Collect layers are a bit mask of Vehicle and Driver. The car's body collider is put
            // on Vehicle further down, so it can collect.
            pickup.collectLayers = (1 << Layer("Vehicle")) | (1 << Layer("Driver"));
            prefabs.Add(prefab);
        }
        // The prefab at index 1 gets a Base child named after each crash effect.
        foreach (CrashEffect.Effect e in Enum.GetValues(typeof(CrashEffect.Effect)))
            Part(prefabs[1], "Base/" + e);
        // The theme coin's resource paths are served by the plain coin prefab.
        foreach (string coin in new[] { "/CoinPickup_China", "/PresentPickup" })
            Resources.Provide(Global.ResourceRoot + coin, prefabs[0]);
        var pool = new GameObject("PickupPool");
        pool.SetActive(false);
        pool.AddComponent<ObjectPool>();
        // The pool gets its prefabs before activation, so its start-up sees them.
        pool.AddComponent<PickupPool>().objects = prefabs.ToArray();
        pool.AddComponent<PickupManager>();
        pool.SetActive(true);

        // The car is built inactive, with the child paths Vehicle and VehicleAbilityManager look
        // up, and activated once they all exist.
        var car = new GameObject("Car");
        car.SetActive(false);
        var vehicle = car.AddComponent<Vehicle>();
        car.AddComponent<VehicleAbilityManager>();
        Part(car, "Body", typeof(Rigidbody));
        Part(car, "Body/COM");
        Part(car, "Body/FX/CrashFX", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
        foreach (string fxName in new[] { "ExhaustFX", "EngineSmokeFX", "Explosion", "ExplosionSmokeFX", "ExplosionLight" })
            Part(car, "Body/FX/" + fxName);
        Part(car, "Body/Sound/EngineSoundSource", typeof(AudioSource));
        Part(car, "Body/Sound/RoadNoiseSoundSource", typeof(AudioSource));
        Part(car, "Body/DriverPosition/SteeringWheelRoot");
        Part(car, "Body/Collision/COL_Body", typeof(BoxCollider)).layer = Layer("Vehicle");
        car.SetActive(true);

        var manager = new GameObject("GameManager");
        manager.SetActive(false);
        // The GameManager and CameraManager objects stay inactive: only their instances and the
        // fields the pickups read are set, and their own start-up never runs.
        GameManager.instance = manager.AddComponent<GameManager>();
        GameManager.instance.playerVehicle = vehicle;
        var cameras = new GameObject("CameraManager");
        cameras.SetActive(false);
        CameraManager.instance = cameras.AddComponent<CameraManager>();
        // This camera projects a pickup's world position onto the HUD for the coin bling.
        CameraManager.instance.activeCamera = new GameObject("Camera").AddComponent<Camera>();

        // The one step runs the start-up of everything activated above.
        EngineLoop.Step();
        return vehicle;
    }

    /// <summary>
    /// The car's body collider is the one passed as "other" in trigger messages.
    /// </summary>
    static Collider Body(Vehicle car) { return car.transform.Find("Body/Collision/COL_Body").GetComponent<Collider>(); }

    // A pickup placed on the road as the world builder's spawn points place them.
    static Pickup Spawn(PickupManager.PickupType type, Vector3 position)
    {
        var point = new GameObject("PickupSpawn");
        point.transform.position = position;
        PickupPool.instance.SpawnPickup(point.transform, (int)type);
        // Finds the pickup just spawned by its type index and spawn position. Single throws if
        // there is none, or more than one at that spot.
        return Object.FindObjectsOfType<Pickup>().Single(p => p.index == (int)type && p.transform.position == position);
    }

    [Fact]
    public void TheCarCollectsACoinAndItBlingsToTheCounter()
    {
        Vehicle car = Run();
        Text counter = GameObject.Find("HUD/Common/CoinRoot/Coin/Text").GetComponent<Text>();
        string before = counter.text;
        bool finished = false;
        Action onFinished = () => finished = true;
        CoinBlinger.onFinishedBling += onFinished;

        Pickup coin = Spawn(PickupManager.PickupType.CoinPickup, new Vector3(0, 1, 10));
        // Sends the trigger the physics engine would send when the car's body enters the coin.
        coin.SendMessage("OnTriggerEnter", Body(car));
        Assert.Equal(1, GameData.coinsCollected);
        // The collected coin is deactivated.
        Assert.False(coin.gameObject.activeSelf);

        // One HUD coin leaves from where the camera saw the pickup (above the canvas centre)
        BlingCoin bling = CoinBlinger.instance.coins.Single(c => c.gameObject.activeSelf);
        // The coin at (0, 1, 10) lies on the camera's axis, so its HUD start is at x 0, a little
        // above the centre.
        Assert.Equal(0f, bling.startPos.x, 2);
        Assert.InRange(bling.startPos.y, 40f, 43f);
        EngineLoop.Step(20);
        // After 20 steps the HUD coin has left its start.
        Assert.NotEqual(bling.startPos, bling.xForm.localPosition);

        // and lands on the counter, which counts it
        EngineLoop.Step(60);
        CoinBlinger.onFinishedBling -= onFinished;
        Assert.False(bling.gameObject.activeSelf);
        Assert.Equal(0, CoinBlinger.instance.activeCoins);
        Assert.True(finished);
        // The counter goes up by exactly one.
        Assert.Equal((int.Parse(before) + 1).ToString(), counter.text);
    }

    [Fact]
    public void ABlingOfSeventyFiveCoinsCountsSeventyFive()
    {
        Run();
        Text counter = GameObject.Find("HUD/Common/CoinRoot/Coin/Text").GetComponent<Text>();
        int before = int.Parse(counter.text);

        // One bling carrying 75 coins has to raise the counter by 75 once all its flying coins
        // have landed within 180 steps.
        CoinBlinger.instance.SpawnBling(Vector3.zero, 75);
        EngineLoop.Step(180);

        Assert.Equal(0, CoinBlinger.instance.activeCoins);
        Assert.Equal(before + 75, int.Parse(counter.text));
    }

    [Fact]
    public void APowerUpRunsForItsTimeThenRunsOut()
    {
        Vehicle car = Run();
        var changes = new List<string>();
        // Records each ability change as "Ability on" or "Ability off", in order.
        Action<Vehicle.Ability, bool> watch = (ability, on) => changes.Add(ability + (on ? " on" : " off"));
        VehicleAbilityManager.onPickupStatusChanged += watch;
        try
        {
            // The shield is still on after 14 s and gone after 16 s, so it lasts between 14 and 16
            // s. While it is on, the car could survive a hit.
            Spawn(PickupManager.PickupType.ShieldPickup, new Vector3(0, 1, 10)).SendMessage("OnTriggerEnter", Body(car));
            Assert.True(car.abilityManager.IsAbilityActive(Vehicle.Ability.Shield));
            Assert.True(car.CouldSurviveHit());
            EngineLoop.Step(60 * 14);
            Assert.True(car.abilityManager.IsAbilityActive(Vehicle.Ability.Shield));
            EngineLoop.Step(60 * 2);
            Assert.False(car.CouldSurviveHit());
            Assert.Equal(new[] { "Shield on", "Shield off" }, changes);
        }
        finally
        {
            VehicleAbilityManager.onPickupStatusChanged -= watch;
        }
    }

    [Fact]
    public void AnOwnedSpecialVehicleDoublesItsPowerUpForEveryUse()
    {
        // the player owns the special vehicle whose ability is the missiles: they last twice as long, each time
        typeof(GameData).GetField("androidSavePath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);   // this device's folder
        GameData.Load();
        // Marks as unlocked the vehicle whose special ability is Missiles, and saves, so the
        // GameData.Load inside Run reads it back.
        GameData.SetVehicleUnlocked(Array.Find(VehicleInfoSet.instance.data, v => v.specialAbility == Vehicle.Ability.Missiles).index);
        Assert.True(GameData.Save());
        Vehicle car = Run();
        // Each use must still be active at 29 s and over by 31 s. The second use lasts as long as
        // the first, so the doubling is not used up. The spawn z differs per use, so Spawn finds
        // the new pickup.
        for (int use = 0; use < 2; use++)
        {
            Spawn(PickupManager.PickupType.LauncherPickup, new Vector3(0, 1, 10 + use)).SendMessage("OnTriggerEnter", Body(car));
            EngineLoop.Step(60 * 29);
            Assert.True(car.abilityManager.IsAbilityActive(Vehicle.Ability.Missiles));
            EngineLoop.Step(60 * 2);
            Assert.False(car.abilityManager.IsAbilityActive(Vehicle.Ability.Missiles));
        }
    }

    [Fact]
    public void AShieldPickedUpInTheLastSecondOfTheOldOneStaysShown()
    {
        Vehicle car = Run();
        // the shield bubble on the car's body, as the vehicle prefab holds it
        var fx = new GameObject("ShieldFX", typeof(ParticleSystem));
        fx.SetActive(false);
        // The shield effect hangs under Body/FX, where ShieldFXController expects the car's body.
        // Its mesh starts hidden.
        fx.transform.SetParent(car.transform.Find("Body/FX"), false);
        var shield = fx.AddComponent<ShieldFXController>();
        shield.fx = fx.GetComponent<ParticleSystem>();
        shield.mesh = Part(fx, "Mesh", typeof(MeshRenderer));
        shield.mesh.SetActive(false);
        fx.SetActive(true);

        Spawn(PickupManager.PickupType.ShieldPickup, new Vector3(0, 1, 10)).SendMessage("OnTriggerEnter", Body(car));
        // At 14.5 s the old shield's bubble has begun to shrink below 0.9 scale.
        EngineLoop.Step(60 * 14 + 30);
        Assert.True(shield.mesh.transform.localScale.x < 0.9f);
        // The second pickup sits at z 12 so Spawn can tell it from the first.
        Spawn(PickupManager.PickupType.ShieldPickup, new Vector3(0, 1, 12)).SendMessage("OnTriggerEnter", Body(car));
        // A second later the first shield would have run out. The renewed one still shows its
        // bubble at full scale with its particles playing.
        EngineLoop.Step(60);
        Assert.True(car.abilityManager.IsAbilityActive(Vehicle.Ability.Shield));
        Assert.True(shield.mesh.activeSelf);
        Assert.Equal(Vector3.one, shield.mesh.transform.localScale);
        Assert.True(shield.fx.isPlaying);
    }

    [Fact]
    public void PickupsAreChosenByWeightWithinTheirDistanceLimits()
    {
        Vehicle car = Run();
        var driver = new GameObject("Driver");
        driver.SetActive(false);
        // The car gets an inactive Driver before pickups are requested.
        car.myDriver = driver.AddComponent<Driver>();
        Transform point = new GameObject("PickupSpawn").transform;
        // A fixed seed keeps the weighted choices repeatable, so the counts fall in the asserted
        // ranges.
        UnityEngine.Random.InitState(5);
        // There is one count per pickup type, and index 0 is the coin.
        int[] counts = new int[7];
        // Each request spawns, counts and releases its pickup, so the next Single sees just one
        // pickup in the scene.
        Action request = () =>
        {
            PickupManager.RequestSpawn(point, false);
            Pickup pickup = Object.FindObjectsOfType<Pickup>().Single();
            counts[pickup.index]++;
            PickupPool.instance.ReleasePickup(pickup.gameObject);
        };

        // Standing still: a power-up once chosen waits out its distance, the coin is always there
        GameData.travelledDistance = 100000;
        for (int i = 0; i < 100; i++) request();
        Assert.InRange(counts[0], 94, 99);
        // With the distance fixed, each power-up can be chosen at most once, and coins fill 94 to
        // 99 of the 100 requests.
        Assert.All(counts.Skip(1), n => Assert.InRange(n, 0, 1));

        // Driving on past every limit: each is chosen by its weight
        Array.Clear(counts, 0, counts.Length);
        for (int i = 0; i < 600; i++)
        {
            GameData.travelledDistance += 1000;
            request();
        }
        Assert.InRange(counts[0], 260, 360);
        Assert.True(counts[(int)PickupManager.PickupType.HourglassPickup] > counts[(int)PickupManager.PickupType.CrashEffectPickup] * 3 / 2);
    }

    // A prop as the world places it: a trigger collider on a root that goes when the prop is destroyed.
    static DestructibleProp Prop(string name, bool tree, bool stopsCar)
    {
        // The root stays inactive while the trunk gets its collider, its DestructibleTrigger layer
        // and a single TreeTrunk effect placed on itself.
        var root = new GameObject(name);
        root.SetActive(false);
        GameObject trunk = Part(root, "Trunk", typeof(BoxCollider));
        trunk.layer = Layer("DestructibleTrigger");
        var prop = trunk.AddComponent<DestructibleProp>();
        prop.isTree = tree;
        prop.canStopCar = stopsCar;
        prop.effects = new[] { new EffectsSet { effect = FXManager.FXType.TreeTrunk, location = trunk.transform } };
        root.SetActive(true);
        return prop;
    }

    [Fact]
    public void AMissileBlastDestroysAPropAndOnlyTheCarCountsTrees()
    {
        Vehicle car = Run();
        // The launcher mounted on the car as GameManager mounts it; its missile waits on the launcher's base
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject missilePrefab = Part(prefabs, "Missile", typeof(Rigidbody), typeof(MeshRenderer), typeof(BoxCollider), typeof(Missile));
        missilePrefab.layer = Layer("Projectile");
        Part(missilePrefab, "Trail", typeof(TrailRenderer));
        Part(missilePrefab, "Exhaust");
        GameObject launcherPrefab = Part(prefabs, "Launcher", typeof(Animator));
        var launcher = launcherPrefab.AddComponent<MissileLauncher>();
        launcher.missilePrefab = missilePrefab;
        launcher.missileRef = Part(launcherPrefab, "Launcher_Base/MissileRef").transform;
        Transform mount = Part(car.gameObject, "Body/Weapons/Launcher_Ref").transform;
        // The launcher is instantiated at the mount and parented to it. The missile inside is
        // found even while inactive.
        Object.Instantiate(launcherPrefab, mount.position, mount.rotation).transform.parent = mount;
        Missile missile = car.GetComponentInChildren<Missile>(true);

        // The game counts as started only within this try, and the finally turns it off again for
        // later tests.
        GameManager.gameStarted = true;
        try
        {
            Spawn(PickupManager.PickupType.LauncherPickup, new Vector3(0, 1, 10)).SendMessage("OnTriggerEnter", Body(car));
            // Steps up to 60 frames until the missile leaves the launcher, as parent null shows.
            // It then flies forward along z.
            for (int i = 0; i < 60 && missile.transform.parent != null; i++) EngineLoop.Step();
            Assert.Null(missile.transform.parent);
            Assert.True(missile.GetComponent<Rigidbody>().velocity.z > 0);

            // It meets a tree: each side hears of the hit
            DestructibleProp blasted = Prop("Tree", true, false);
            // Both the prop and the missile get the trigger, as physics would tell each side. The
            // prop's whole root is deactivated and the missile's mesh hidden.
            blasted.SendMessage("OnTriggerEnter", missile.GetComponent<Collider>());
            missile.SendMessage("OnTriggerEnter", blasted.GetComponent<Collider>());
            Assert.False(blasted.transform.root.gameObject.activeSelf);
            Assert.False(missile.GetComponent<MeshRenderer>().enabled);
            // the blast's and the tree's effects come in their authored colour
            Assert.All(Object.FindObjectsOfType<ParticleSystem>().Where(p => p.isPlaying), p => Assert.Equal(EffectColor, p.main.startColor.color));
            // A tree destroyed by the missile does not count toward treesHit. The car's own hit
            // below does.
            Assert.Equal(0, GameData.treesHit);

            DestructibleProp hit = Prop("Tree", true, false);
            hit.SendMessage("OnTriggerEnter", Body(car));
            Assert.False(hit.transform.root.gameObject.activeSelf);
            Assert.Equal(1, GameData.treesHit);
        }
        finally
        {
            GameManager.gameStarted = false;
        }
    }

    [Fact]
    public void MachineGunsFireWhileTheirPowerUpLastsThenPackAway()
    {
        Vehicle car = Run();
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        // The casing turns itself off after a time. The gun prefab fires and runs
        // AE_DisableObject, and the LMG pools casings and clones gunPrefab per mount.
        GameObject casing = Part(prefabs, "Casing", typeof(Rigidbody), typeof(TimedDisableOnEnable));
        GameObject gunPrefab = Part(prefabs, "Gun", typeof(Animator), typeof(MachineGun), typeof(AE_DisableObject));
        Part(gunPrefab, "Barrel/Fire_Point");
        Part(gunPrefab, "Sound", typeof(AudioSource));
        GameObject lmgPrefab = Part(prefabs, "LMG", typeof(LineRenderer), typeof(ObjectPool), typeof(LightMachineGuns));
        lmgPrefab.GetComponent<ObjectPool>().objects = new[] { casing };
        lmgPrefab.GetComponent<LightMachineGuns>().gunPrefab = gunPrefab;
        // The LMG base starts hidden and is shown when the power-up starts.
        Part(lmgPrefab, "LMG_Base").SetActive(false);

        // Mounted as GameManager mounts them: a gun on each barrel mount
        Transform mount = Part(car.gameObject, "Body/Weapons/LMG_Ref").transform;
        Part(mount.gameObject, "Left");
        Part(mount.gameObject, "Right");
        var lmg = Object.Instantiate(lmgPrefab, mount.position, mount.rotation).GetComponent<LightMachineGuns>();
        // GetComponentsInChildren includes the mount itself, so it is skipped. A gun is attached
        // to each of Left and Right, which makes the two guns counted at 804.
        foreach (Transform barrel in mount.GetComponentsInChildren<Transform>())
            if (barrel != mount) lmg.AttachGunToMount(barrel);
        lmg.transform.parent = mount;
        MachineGun[] guns = lmg.GetComponentsInChildren<MachineGun>(true);
        Assert.Equal(2, guns.Length);

        Spawn(PickupManager.PickupType.LMGPickup, new Vector3(0, 1, 10)).SendMessage("OnTriggerEnter", Body(car));
        // Half a second in, the base shows, both guns have Fire set, and more than two casings are
        // active.
        EngineLoop.Step(30);
        Assert.True(lmg.baseObject.activeSelf);
        Assert.All(guns, gun => Assert.True(gun.GetComponent<Animator>().GetBool("Fire")));
        Assert.True(Object.FindObjectsOfType<TimedDisableOnEnable>().Length > 2);

        // The power-up runs out: the guns play their Disable clip, whose last key packs the base away
        EngineLoop.Step(60 * 10);
        Assert.All(guns, gun => Assert.True(gun.GetComponent<Animator>().GetBool("Disable")));
        Assert.True(lmg.baseObject.activeSelf);
        // Sends the animation event that ends the Disable clip, which hides the base.
        guns[0].SendMessage("DisableObject");
        Assert.False(lmg.baseObject.activeSelf);
    }

    [Fact]
    public void ArmorTakesAHitPerPointAndBlowsUpTrafficOnTheWay()
    {
        Vehicle car = Run();
        // One traffic car on a three-node path. The step puts it on the road.
        Traffic(1, 3);
        EngineLoop.Step();
        VehicleTraffic traffic = Object.FindObjectOfType<VehicleTraffic>();
        ExplosionTrigger explosion = traffic.GetComponentInChildren<ExplosionTrigger>();
        DestructibleProp wall = Prop("Wall", false, true);

        // Unprotected, the car does not get through: the crash is the physics' business
        explosion.SendMessage("OnTriggerEnter", Body(car));
        wall.SendMessage("OnTriggerEnter", Body(car));
        // The unarmoured car does not set off the explosion, and the wall stays.
        Assert.False(explosion.FX.activeSelf);
        Assert.True(wall.gameObject.activeInHierarchy);

        // Two armour pickups stack to two points.
        Spawn(PickupManager.PickupType.ArmorPickup, new Vector3(0, 1, 10)).SendMessage("OnTriggerEnter", Body(car));
        Spawn(PickupManager.PickupType.ArmorPickup, new Vector3(0, 1, 12)).SendMessage("OnTriggerEnter", Body(car));
        Assert.Equal(2, car.abilityManager.GetCurrentArmorPoints());

        // Armored, the traffic car blows up and the wall breaks; each costs a point
        explosion.SendMessage("OnTriggerEnter", Body(car));
        // The explosion shows its FX, hides the car's mesh, turns off its colliders and makes its
        // body kinematic.
        Assert.True(explosion.FX.activeSelf);
        Assert.False(explosion.meshToHide.activeSelf);
        Assert.False(traffic.colliderRoot.activeSelf);
        Assert.True(traffic.rBody.isKinematic);
        Assert.Equal(1, car.abilityManager.GetCurrentArmorPoints());
        wall.SendMessage("OnTriggerEnter", Body(car));
        Assert.False(wall.gameObject.activeInHierarchy);
        Assert.Equal(0, car.abilityManager.GetCurrentArmorPoints());
        // With the last point spent, the car could no longer survive a hit.
        Assert.False(car.CouldSurviveHit());
    }

    [Fact]
    public void AThrownHazardPushesTheCarUnlessTheShieldIsUp()
    {
        Vehicle car = Run();
        // The snowball template is inactive. Its burst mask hits only the Vehicle layer, and its
        // hit force of 10 should leave the car moving at −10 along z.
        var snowball = new GameObject("Snowball", typeof(Rigidbody), typeof(BoxCollider));
        snowball.SetActive(false);
        var projectile = snowball.AddComponent<ThrowingHazardPropProjectile>();
        projectile.burstMask = 1 << Layer("Vehicle");
        projectile.hitForce = 10;
        var thrower = new GameObject("Yeti");
        thrower.SetActive(false);
        thrower.transform.position = new Vector3(0, 0, 20);
        // The yeti stands 20 m ahead, facing back toward the car, within its 30 m throw range. It
        // throws once a second.
        thrower.transform.rotation = Quaternion.LookRotation(Vector3.back);
        thrower.AddComponent<ObjectPool>().objects = new[] { snowball };
        var hazard = thrower.AddComponent<ThrowingHazardProp>();
        hazard.throwRange = 30;
        hazard.throwForce = 15;
        hazard.throwRate = 1;
        hazard.facingSpeed = 90;
        Part(thrower, "FX");
        Part(thrower, "ThrowPoint");

        GameManager.gameStarted = true;
        try
        {
            thrower.SetActive(true);
            // Steps 70 frames for a throw and expects exactly one live projectile. The second call
            // relies on the first ball having been deactivated by its hit.
            Func<ThrowingHazardPropProjectile> thrown = () =>
            {
                EngineLoop.Step(70);
                return Object.FindObjectsOfType<ThrowingHazardPropProjectile>().Single();
            };

            ThrowingHazardPropProjectile ball = thrown();
            Assert.True(ball.GetComponent<Rigidbody>().velocity.z < -10f);
            ball.SendMessage("OnTriggerEnter", Body(car));
            Assert.False(ball.gameObject.activeSelf);
            // The ball flew along −z, so its push leaves the car at −10 along z.
            Assert.Equal(-10f, car.rBody.velocity.z, 1);

            // The car's speed is cleared. With the shield up, the next ball leaves it at zero.
            car.rBody.velocity = Vector3.zero;
            Spawn(PickupManager.PickupType.ShieldPickup, new Vector3(0, 1, 10)).SendMessage("OnTriggerEnter", Body(car));
            thrown().SendMessage("OnTriggerEnter", Body(car));
            Assert.Equal(Vector3.zero, car.rBody.velocity);
        }
        finally
        {
            GameManager.gameStarted = false;
        }
    }

    // A traffic car prefab: body with its rigidbody, sound, mesh, look-ahead point and colliders that can explode.
    static GameObject TrafficCar(string name)
    {
        var car = new GameObject(name);
        car.SetActive(false);
        car.AddComponent<VehicleTraffic>();
        // An empty node list on the car's own controller. TrafficNodePath sets the real path when
        // there is one.
        car.AddComponent<VehicleTrafficPathController>().pathNodes = new PathNode[0];
        Part(car, "Body", typeof(Rigidbody), typeof(AudioSource));
        Part(car, "Body/COM");
        // The look-ahead point sits 2 m in front of the body.
        Part(car, "Body/LookAhead").transform.localPosition = new Vector3(0, 0, 2);
        GameObject collision = Part(car, "Body/Collision", typeof(BoxCollider));
        // The collider is on the Vehicle_Traffic layer, and its explosion trigger hides Body/Mesh
        // and shows Body/ExplosionFX.
        collision.layer = LayerMask.NameToLayer("Vehicle_Traffic");
        var explosion = collision.AddComponent<ExplosionTrigger>();
        explosion.meshToHide = Part(car, "Body/Mesh");
        explosion.FX = Part(car, "Body/ExplosionFX");
        return car;
    }

    // A road section's traffic: car prefabs in the spawner's pool, an end trigger and (if any nodes) a node path below it;
    // inactive, it is a section prefab.
    static TrafficSpawner Traffic(int carCount, bool active, Vector3 end, params Vector3[] nodes)
    {
        var root = new GameObject("Traffic");
        root.SetActive(false);
        // The spawner's pool holds two car prefabs, Van and Truck.
        root.AddComponent<ObjectPool>().objects = new[] { TrafficCar("Van"), TrafficCar("Truck") };
        var spawner = root.AddComponent<TrafficSpawner>();
        spawner.carCount = carCount;
        // The nodes are made under Path before TrafficNodePath is added, so it finds them all.
        for (int i = 0; i < nodes.Length; i++)
            Part(root, "Path/Node" + i, typeof(PathNode)).transform.position = nodes[i];
        if (nodes.Length > 0)
            Part(root, "Path", typeof(TrafficNodePath));
        // The end trigger is placed in world space while the root is at the origin. Moving the
        // root later moves the trigger with it.
        Part(root, "End", typeof(BoxCollider), typeof(TrafficEndTrigger)).transform.position = end;
        // Left inactive, the root serves as a section prefab for a pool.
        root.SetActive(active);
        return spawner;
    }

    static TrafficSpawner Traffic(int carCount, int nodes, bool active = true)
    {
        // Nodes are spaced 20 m along z from 0, and the end is at the last one. For example, 4
        // nodes sit at 0, 20, 40 and 60 with the end at 60; 1 node gives the end at 0.
        return Traffic(carCount, active, new Vector3(0, 0, 20 * (nodes - 1)), Enumerable.Range(0, nodes).Select(i => new Vector3(0, 0, 20 * i)).ToArray());
    }

    [Fact]
    public void TrafficDrivesItsPathAndIsRecycledAtTheEnd()
    {
        TrafficSpawner spawner = Traffic(1, 4);
        PathNode[] nodes = spawner.GetComponentInChildren<TrafficNodePath>().path;
        EngineLoop.Step();

        // Put on a free node, heading for the one after it
        VehicleTraffic car = Object.FindObjectOfType<VehicleTraffic>();
        // The car stands on a node that is now marked occupied. It heads for the next node, or for
        // the last one if it stands there.
        int at = Array.FindIndex(nodes, n => n.transform.position == car.transform.position);
        Assert.True(at >= 0 && nodes[at].occupied);
        Assert.Same(spawner, car.mySpawner);
        Assert.Same(nodes[Math.Min(at + 1, nodes.Length - 1)], car.pathController.currentNode);

        // Drifted to the left of its path, it steers right, towards the node
        car.transform.position += new Vector3(-4, 0, 0);
        EngineLoop.Step();
        Assert.True(car.steeringAngle > 10f);

        // The player's car in the end trigger is not traffic; the traffic car there goes back to the pool
        TrafficEndTrigger end = spawner.GetComponentInChildren<TrafficEndTrigger>();
        // A collider on a plain object is not traffic, so the end trigger leaves the car alone.
        end.SendMessage("OnTriggerEnter", new GameObject("Player").AddComponent<BoxCollider>());
        Assert.True(car.gameObject.activeSelf);
        end.SendMessage("OnTriggerEnter", car.colliderRoot.GetComponent<Collider>());
        Assert.False(car.gameObject.activeSelf);
        // The recycled car is deactivated and put back under the spawner.
        Assert.Same(spawner.transform, car.transform.parent);

        // A new one enters at the start of the path; on reaching its last node it is recycled too
        EngineLoop.Step();
        car = Object.FindObjectOfType<VehicleTraffic>();
        // The replacement enters at node 0 and heads for node 1.
        Assert.Equal(nodes[0].transform.position, car.transform.position);
        Assert.Same(nodes[1], car.pathController.currentNode);
        // The car is placed 2 m short of each later node in turn, the distance of its look-ahead
        // point. After the last node it is recycled.
        for (int i = 1; i < nodes.Length; i++)
        {
            car.transform.position = nodes[i].transform.position - new Vector3(0, 0, 2);
            EngineLoop.Step();
        }
        Assert.False(car.gameObject.activeSelf);

        // On a path of one node a car starts on it, facing the spawner's way
        spawner = Traffic(1, 1);
        // With a single node, the new car takes the spawner's 90° turn as its own facing.
        spawner.transform.rotation = Quaternion.Euler(0, 90, 0);
        EngineLoop.Step();
        car = Object.FindObjectsOfType<VehicleTraffic>().Single(c => c.mySpawner == spawner);
        Assert.True(car.transform.rotation == spawner.transform.rotation);
    }

    [Fact]
    public void WithoutAPathTheIntroCarDrivesStraightOnToTheEnd()
    {
        // With gameStarted off, the spawner behaves as in the intro.
        GameManager.gameStarted = false;
        // the intro's section lies 100 m down the world
        TrafficSpawner spawner = Traffic(1, false, new Vector3(0, 0, 40));
        // The end trigger was placed at z 40 while the root was at the origin. Moving the root to
        // z 100 puts it at z 140.
        spawner.transform.position = new Vector3(0, 0, 100);
        spawner.gameObject.SetActive(true);
        EngineLoop.Step();
        VehicleTraffic car = Object.FindObjectOfType<VehicleTraffic>();
        Assert.False(car.usingPath);
        Assert.Equal(new Vector3(0, 0, 100), car.transform.position);
        // With no path, the car starts on the spawner at z 100 and drives straight at 44 along z.
        Assert.Equal(44f, car.rBody.velocity.z, 3);

        // At 139 the car is still short of the end at 140 and stays. At 141 it is past and
        // recycled.
        car.transform.position = new Vector3(0, 0, 139);
        EngineLoop.Step();
        Assert.True(car.gameObject.activeSelf);
        car.transform.position = new Vector3(0, 0, 141);
        EngineLoop.Step();
        Assert.False(car.gameObject.activeSelf);
    }

    static string TrafficLayout()
    {
        // Steps once so new traffic is placed, then lists each active car as name@z.
        EngineLoop.Step();
        return string.Join(" ", Object.FindObjectsOfType<VehicleTraffic>().Select(c => c.name + "@" + c.transform.position.z));
    }

    [Fact]
    public void TheSameSeedGivesTheSameTraffic()
    {
        // Recording: the section pool's prewarm enables a new section once; its spawner makes one seed, when it fills
        // its path, and hands it on
        var seeds = new List<int>();
        // Records every seed the spawners hand out.
        Action<int> record = seeds.Add;
        TrafficSpawner.onSetSeed += record;
        ObjectPool sections = new GameObject("Sections").AddComponent<ObjectPool>();
        // Prewarms a pool from an inactive section prefab of 3 cars on 8 nodes, then enables one
        // copy.
        sections.Init(new[] { Traffic(3, 8, false).gameObject }, true);
        sections.GetObject(0).SetActive(true);
        string recorded = TrafficLayout();
        TrafficSpawner.onSetSeed -= record;
        // Exactly one seed must have been handed out.
        int seed = Assert.Single(seeds);

        // Replaying: the seed is handed back and the same cars stand on the same nodes
        EngineLoop.Reset();
        Func<int> replay = () => seed;
        TrafficSpawner.onGetSeed += replay;
        try
        {
            Traffic(3, 8);
            Assert.Equal(recorded, TrafficLayout());
        }
        finally
        {
            TrafficSpawner.onGetSeed -= replay;
        }
    }
}
