/*
 * Creates the piece's physics body at its origin, with GetBodyDef adjusting the definition, then
 * runs the base setup.
 */
using Box2D.XNA;

namespace Boost
{
    class Static : Base
    {
        public override void BuildPhysics(Level l, World physics)
        {
            BodyDef bd = new BodyDef();
            bd.position = GetOrigin();
            GetBodyDef(ref bd);

            HingeBody = physics.CreateBody(bd);

            base.BuildPhysics(l, physics);
        }
    }
}
