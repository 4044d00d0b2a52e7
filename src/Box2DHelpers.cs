/*
 * Builds Box2DX bodies and shapes for Unity objects, and draws them for debugging.
 * CreateBodyFromObject reads an object's colliders and transform into a list of box and circle
 * descriptors. CreateMultiShape turns each descriptor into a Box2D shape def through
 * CreateBoxShape or CreateSphereShape, attaches them all to one body, and then overrides the mass
 * when one is given. CreateSphere and CreateBox are shortcuts for a single shape. Each shape def
 * gets density 1, so shape sizes only decide how mass and inertia are spread.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Box2DX.Common;
using Box2DX.Collision;
using Box2DX.Dynamics;
using Box2DX.Multiphase;
using Box2DX.Dynamics.Joints;
using Box2DX.Dynamics.Contacts;

public class Box2DHelpers
{

    /// <summary>
    /// Mutable holder for SendMessage calls, which cannot return a value: the receiver writes Value
    /// and the sender reads it after the call.
    /// </summary>
    public class MessageArgs<T>
    {
        public T Value;
    };

    /// <summary>
    /// Mass and inertia are set on the body def rather than coming from the shape, and no
    /// SetMassFromShapes call follows here.
    /// </summary>
    public static Body CreateSphere(World world, float x, float y, float radius, float Mass, float Bounciness, float friction)
    {
        BodyDef NewBodyDef = new BodyDef();
        NewBodyDef.MassData.Mass = Mass;
        // Solid-disc inertia is half of Mass times radius squared, so Mass 2 and radius 1 give 1.
        // The dot product of two zero vectors adds nothing.
        NewBodyDef.MassData.I = Mass * (0.5f * radius * radius + Vec2.Dot(Vec2.Zero, Vec2.Zero));
        NewBodyDef.Position.X = x;
        NewBodyDef.Position.Y = y;

        Body NewBall = world.CreateBody(NewBodyDef);
        // The circle sits at the body origin and uses the given restitution and friction.
        NewBall.CreateShape(CreateSphereShape(new SCircleDef(Vec2.Zero, radius), Bounciness, friction));

        return NewBall;
    }

    /// <summary>
    /// Copies the offset and radius from the descriptor into a circle def, with density fixed at 1
    /// whatever the caller wants.
    /// </summary>
    public static CircleDef CreateSphereShape(SCircleDef shapeDef, float Bounciness, float friction)
    {
        CircleDef ShapeDef = new CircleDef();

        ShapeDef.LocalPosition = shapeDef.offset;
        ShapeDef.Density = 1f; //move to BodyDef
        ShapeDef.Radius = shapeDef.size;
        ShapeDef.Friction = friction;
        ShapeDef.Restitution = Bounciness;

        return ShapeDef;
    }

    /// <summary>
    /// Makes a single box centred on the body. sizeX and sizeY are half-extents, so 1 and 0.5 give
    /// a 2 by 1 box. It goes through CreateMultiShape, so the mass override applies here too.
    /// </summary>
    public static Body CreateBox(World world, float x, float y, float sizeX, float sizeY, float angle, float Mass, float Bounciness, float Friction)
    {
        return CreateMultiShape(world, x, y, angle, Mass, Bounciness, Friction, false, new HelperShapeDef[] { new SBoxDef(new Vec2(sizeX, sizeY)) });
    }

    /// <summary>
    /// A descriptor whose type is PolygonShape must be an SBoxDef, and any other must be an
    /// SCircleDef, because the type field alone picks the cast. Bounciness, friction and the sensor
    /// flag are shared by all shapes on the body.
    /// </summary>
    public static Body CreateMultiShape(World world, float x, float y, float angle, float Mass, float Bounciness, float Friction, bool Sensor, HelperShapeDef[] shapes)
    {
        BodyDef NewBox = new BodyDef();
        NewBox.MassData.Mass = Mass;
        NewBox.Position.X = x;
        NewBox.Position.Y = y;
        NewBox.Angle = angle;

        Body BoxBody = world.CreateBody(NewBox);

        foreach(HelperShapeDef Desc in shapes)
        {
            ShapeDef NewShapeDef = null;
            if (Desc.type == ShapeType.PolygonShape)
            {
                NewShapeDef = CreateBoxShape((SBoxDef)Desc, Bounciness, Friction);
            }
            else
            {
                NewShapeDef = CreateSphereShape((SCircleDef)Desc, Bounciness, Friction);
            }

            NewShapeDef.IsSensor = Sensor;

            BoxBody.CreateShape(NewShapeDef);
        }

        // A Mass of zero skips the override and leaves the zero mass from the body def.
        if (Mass > 0f)
        {
            // Shape densities are all 1, so this only sets the distribution and the centre. The mass
            // is then forced to Mass and the inertia scaled to match, times 7.
            BoxBody.SetMassFromShapes();
            MassData Data = new MassData();
            Data.Center = BoxBody.GetLocalCenter();
            // Example: if the shapes give mass 4 and inertia 2 and Mass is 2, the inertia becomes
            // 2 × (2 / 4) × 7 = 7.
            Data.I = BoxBody.GetInertia() * (Mass / BoxBody.GetMass()) * 7;
            Data.Mass = Mass;
            BoxBody.SetMass(Data);
        }

        return BoxBody;
    }

    /// <summary>
    /// SetAsBox takes half-extents plus a local centre and angle, so size holds half the width and
    /// height.
    /// </summary>
    public static PolygonDef CreateBoxShape(SBoxDef boxdef, float Bounciness, float Friction)
    {
        PolygonDef poly = new PolygonDef();

        poly.Density = 1f; //move to BodyDef
        poly.Restitution = Bounciness;
        poly.Friction = Friction;

        poly.SetAsBox(boxdef.size.X, boxdef.size.Y, boxdef.offset, boxdef.angle);

        return poly;
    }

    /// <summary>
    /// The first shape is read before any null check, so the body needs at least one shape. Circles
    /// use Gizmos, so this is called from gizmo callbacks such as OnDrawGizmosSelected.
    /// </summary>
    public static void DrawShape(Body body, Color ShapeColor)
    {
        Shape CurShape = body.GetShapeList();

        do
        {
            if (CurShape.GetType() == ShapeType.PolygonShape)
            {
                PolygonShape Poly = (PolygonShape)CurShape;

                // Each core vertex is moved into world space with the body's transform.
                Vec2[] BoxVerts = Poly.GetCoreVertices();

                Vector3 PreviousPoint = Vector3.zero;
                for (int vert = 0; vert < Poly.VertexCount; ++vert)
                {
                    Vec2 BoxVert = BoxVerts[vert];
                    Vec2 TransformedVert = Box2DX.Common.Math.Mul(body.GetXForm(), BoxVert);

                    Vector3 CurPoint = new Vector3(TransformedVert.X, TransformedVert.Y, 0);

                    // The first vertex only sets the start point, and each later one draws the
                    // edge from its predecessor.
                    if (vert > 0)
                    {
                        Debug.DrawLine(PreviousPoint, CurPoint, ShapeColor);
                    }

                    PreviousPoint = CurPoint;
                }

                // The closing edge from the last vertex back to the first completes the outline.
                Vec2 FirstBoxVert = Box2DX.Common.Math.Mul(body.GetXForm(), BoxVerts[0]);
                Vector3 FirstPoint = new Vector3(FirstBoxVert.X, FirstBoxVert.Y, 0);

                Debug.DrawLine(PreviousPoint, FirstPoint, ShapeColor);
            }
            else
            {
                Gizmos.color = ShapeColor;
                CircleShape Circle = (CircleShape) CurShape;

                // Only the circle's centre needs transforming, because a sphere looks the same at
                // any rotation.
                Vec2 CircleOffset = Box2DX.Common.Math.Mul(body.GetXForm(), Circle.GetLocalPosition());

                Gizmos.DrawSphere(new Vector3(CircleOffset.X,CircleOffset.Y, 0), Circle.GetRadius());
            }
            
            CurShape = CurShape.GetNext();

        } while (CurShape != null);
    }

    /// <summary>
    /// Describes a shape before it becomes a Box2D def. type selects the subclass that
    /// CreateMultiShape casts to, and offset is the shape centre in body-local coordinates.
    /// </summary>
    public class HelperShapeDef
    {
        public ShapeType type;
        public Vec2 offset;
    }

    /// <summary>
    /// size holds half-extents and angle is the local rotation in radians. The constructor centres
    /// the box with no rotation.
    /// </summary>
    public class SBoxDef : HelperShapeDef
    {
        public Vec2 size;
        public float angle;

        public SBoxDef(Vec2 Size)
        {
            type = ShapeType.PolygonShape;
            size = Size;
            offset = Vec2.Zero;
            angle = 0;
        }
    }

    /// <summary>
    /// size is the radius.
    /// </summary>
    public class SCircleDef : HelperShapeDef
    {
        public float size;

        public SCircleDef(Vec2 Offset, float radius)
        {
            type = ShapeType.CircleShape;
            offset.X = Offset.X;
            offset.Y = Offset.Y;
            size = radius;
        }
    }

    /// <summary>
    /// Turns the Unity colliders into Box2D shapes on a single body, using the root's scale and its
    /// z rotation. Physics material and trigger flag are taken from the first collider (the root's own
    /// when it has one), mass from the root's Rigidbody.
    /// </summary>
    public static Body CreateBodyFromObject(GameObject baseObject, bool UseChildren, float ExtraBounciness)
    {
        Collider[] Colliders = null;
        Body NewBody = null;
        if (UseChildren)
        {
            Colliders = baseObject.GetComponentsInChildren<Collider>();
        }
        else
        {
            Colliders = new Collider[] { baseObject.GetComponent<Collider>() };
        }

        float angle = 0;
        Vector3 axis = Vector3.zero;

        baseObject.transform.rotation.ToAngleAxis(out angle, out axis);

        // ToAngleAxis gives degrees about an axis, and multiplying by the axis z turns a pure z
        // rotation into a signed radian angle. For example, 30 degrees about -z becomes about
        // -0.524. An infinite result falls back to no rotation.
        angle = (angle * Mathf.Deg2Rad) * axis.z;
        if (angle == float.PositiveInfinity || angle == float.NegativeInfinity) angle = 0;
        
        // The root's world x and y scale is taken as its own local scale times the parent's lossy
        // scale, with signs dropped.
        Vec2 Scale = new Vec2(Mathf.Abs(baseObject.transform.localScale.x), Mathf.Abs(baseObject.transform.localScale.y));
        if (null != baseObject.transform.parent)
        {
            Scale.X *= Mathf.Abs(baseObject.transform.parent.lossyScale.x);
            Scale.Y *= Mathf.Abs(baseObject.transform.parent.lossyScale.y);
        }

        

        List<HelperShapeDef> Shapes = new List<HelperShapeDef>();

        foreach (Collider Col in Colliders)
        {
            // Only the root's own colliders are treated as the root. Every child's one gets its own
            // local rotation, scale and position applied on top.
            bool ScaleShape = Col.transform != baseObject.transform;

            HelperShapeDef ShapeDescriptor = null;

            if (Col.GetType() == typeof(BoxCollider))
            {
                BoxCollider Box = (BoxCollider)Col;
                // A Unity box size is the full width, so it is scaled and halved: a size of 2 with
                // Scale.X of 3 gives a half-extent of 3. The centre becomes the offset, which is
                // scaled further down.
                SBoxDef Descriptor = new SBoxDef(new Vec2(Box.size.x * Scale.X / 2f, Box.size.y * Scale.Y / 2f));
                ShapeDescriptor = Descriptor;
                Descriptor.offset = new Vec2(Box.center.x, Box.center.y);

                if (ScaleShape)
                {
                    float shapeAngle = 0;
                    axis = Vector3.zero;

                    Col.transform.localRotation.ToAngleAxis(out shapeAngle, out axis);

                    shapeAngle = (shapeAngle * Mathf.Deg2Rad) * axis.z;
                    // Only a finite angle replaces the default of 0.
                    if (shapeAngle != float.PositiveInfinity && shapeAngle != float.NegativeInfinity) Descriptor.angle = shapeAngle;
                    Descriptor.size.X *= Mathf.Abs(Col.transform.localScale.x);
                    Descriptor.size.Y *= Mathf.Abs(Col.transform.localScale.y);
                }

            }
            else if (Col.GetType() == typeof(SphereCollider))
            {
                SphereCollider Sph = (SphereCollider)Col;
                // Only Scale.X scales the radius, so under non-uniform scale the circle follows
                // the width.
                float RadScale = Sph.radius * Scale.X;

                SCircleDef Descriptor = new SCircleDef(new Vec2(Sph.center.x, Sph.center.y), RadScale);
                ShapeDescriptor = Descriptor;

                if (ScaleShape)
                {
                    Descriptor.size *= Mathf.Abs(Col.transform.localScale.x);
                }
            }
            else if (Col.GetType() == typeof(CapsuleCollider))
            {
                CapsuleCollider Cap = (CapsuleCollider)Col;
                Vector2 BoxSize;

                // Direction 0 is the X axis, and Y and Z both take the other branch, which lays
                // the capsule along y. The box covers the straight middle, with half-length height
                // / 2 minus radius and half-thickness radius.
                if (Cap.direction == 0)
                {
                    BoxSize = new Vector2((Cap.height / 2 - Cap.radius) * Scale.X, Cap.radius * Scale.Y);
                }
                else
                {
                    BoxSize = new Vector2(Cap.radius * Scale.X, (Cap.height / 2 - Cap.radius) * Scale.Y);
                }

                SBoxDef Descriptor = new SBoxDef(new Vec2(BoxSize.x, BoxSize.y));
                ShapeDescriptor = Descriptor;

                Descriptor.offset = new Vec2(Cap.center.x, Cap.center.y);

                if (ScaleShape)
                {
                    float shapeAngle = 0;
                    axis = Vector3.zero;

                    Col.transform.localRotation.ToAngleAxis(out shapeAngle, out axis);

                    shapeAngle = (shapeAngle * Mathf.Deg2Rad) * axis.z;
                    if (shapeAngle != float.PositiveInfinity && shapeAngle != float.NegativeInfinity) Descriptor.angle = shapeAngle;
                    Descriptor.size.X *= Mathf.Abs(Col.transform.localScale.x);
                    Descriptor.size.Y *= Mathf.Abs(Col.transform.localScale.y);
                }

                // The end circles scale with the axis across the capsule, matching the box's
                // half-thickness.
                float Radius = Cap.radius;
                if (Cap.direction == 0)
                {
                    Radius *= Scale.Y;
                }
                else
                {
                    Radius *= Scale.X;
                }

                // Two circles sit at the capsule ends, at the centre plus and minus the straight
                // half-length. Example: height 4, radius 1, direction 1, zero centre and scale 1
                // give a box with half-extents 1 and 1 and circles of radius 1 at y = 1 and y =
                // -1.
                for (int capIndex = 0; capIndex < 2; ++capIndex)
                {
                    float Flip = capIndex > 0 ? -1 : 1;

                    // The offset is still unscaled here, so these positions get the root scale and
                    // child position on their own. They are added to Shapes directly and skip the
                    // scaling below.
                    Vec2 capsulePos = Descriptor.offset;
                    if (Cap.direction == 0)
                    {
                        capsulePos.X += (Cap.height / 2 - Cap.radius) * Flip;
                    }
                    else
                    {
                        capsulePos.Y += (Cap.height / 2 - Cap.radius) * Flip;
                    }

                    capsulePos.X *= Scale.X;
                    capsulePos.Y *= Scale.Y;

                    if (ScaleShape)
                    {
                        capsulePos += new Vec2(Col.transform.localPosition.x * Scale.X, Col.transform.localPosition.y * Scale.Y);
                    }

                    SCircleDef capsuleCircle = new SCircleDef(capsulePos, Radius);
                    Shapes.Add(capsuleCircle);
                }
            }
            else
            {
                // Any other collider falls back to its world-space bounds, which are already
                // scaled, so the root scale is not applied to the size. For a child, the world
                // rotation rather than the local one gives the angle.
                Vector2 Size = new Vector2(Col.bounds.size.x / 2, Col.bounds.size.y / 2);

                SBoxDef Descriptor = new SBoxDef(new Vec2(Size.x, Size.y));
                ShapeDescriptor = Descriptor;

                if (ScaleShape)
                {
                    float colAngle = 0;
                    axis = Vector3.zero;

                    Col.transform.rotation.ToAngleAxis(out colAngle, out axis);

                    colAngle = (colAngle * Mathf.Deg2Rad) * axis.z;
                    if (colAngle != float.PositiveInfinity && colAngle != float.NegativeInfinity) Descriptor.angle = colAngle;
                }
            }

            // The collider centre is scaled by the root scale. For a child, its scaled local
            // position is added so the shape lands where the child sits relative to the root.
            ShapeDescriptor.offset.X *= Scale.X;
            ShapeDescriptor.offset.Y *= Scale.Y;

            if (ScaleShape)
            {
                ShapeDescriptor.offset += new Vec2(Col.transform.localPosition.x * Scale.X, Col.transform.localPosition.y * Scale.Y);
            }

            Shapes.Add(ShapeDescriptor);
        }

        // PhysicsWorld.m_Inst must exist. The body sits at the root's world position with its z
        // rotation, and without a Rigidbody the mass is 0, so CreateMultiShape skips the mass
        // override.
        NewBody = CreateMultiShape(PhysicsWorld.m_Inst.m_World, baseObject.transform.position.x, baseObject.transform.position.y, angle,
                                                baseObject.rigidbody ? baseObject.rigidbody.mass : 0, Colliders[0].material.bounciness + ExtraBounciness, Colliders[0].material.dynamicFriction, Colliders[0].isTrigger, Shapes.ToArray());

        // The contact listener reads this GameObject back to send collision messages.
        NewBody.SetUserData(baseObject);

        return NewBody;
    }
}
