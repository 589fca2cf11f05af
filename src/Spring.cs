/// <summary>
/// A damped spring on one float: strength pulls Value toward the target and damper takes speed
/// away, so a kick from SetVelocity swings around the target and settles.
/// </summary>
public class Spring
{
    private float strength;
    private float damper;
    private float target;
    private float velocity;
    private float value;

    public float Value { get { return value; } }

    public void Update(float deltaTime){
        float force = (target - value) * strength - velocity * damper;
        // Velocity first, then value with the new velocity, keeps a stiff spring stable.
        velocity += force * deltaTime;
        value += velocity * deltaTime;
    }

    public void SetTarget(float target){
        this.target = target;
    }

    public void SetVelocity(float velocity){
        this.velocity = velocity;
    }

    public void SetDamper(float damper){
        this.damper = damper;
    }

    public void SetStrength(float strength){
        this.strength = strength;
    }
}
