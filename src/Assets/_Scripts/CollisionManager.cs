// Collision state shared by the run's triggers.
public static class CollisionManager {
    // True while a FlipCarTrigger rolls the car over.
    public static bool flipping = false;
}
