/*
 * Base class for GUI widgets. It keeps one Rect for position and size and a set of GuiFlags.
 * Subclasses supply render and may override onEvent and update. Containers such as GuiPanel write
 * the position just before rendering, and all size setters write into the same Rect.
 */
using UnityEngine;

namespace MeldeMex
{
    public abstract class GuiElement
    {
        protected Rect        mRect = new Rect();
        
        /// <summary>
        /// Subclasses set these; the base class only reads them.
        /// </summary>
        protected GuiFlags mFlags;

        protected GuiElement()
        {
        }

        public abstract void render();

        public virtual void onEvent()
        {
        }

        public virtual void update(float timeStep)
        {            
        }
                
        public bool hasAnyFlag(GuiFlags flag)
        {
            // True when at least one bit of flag is set, not only when all of them are.
            return (mFlags & flag) != 0;
        }        

        public Vector2 getSize()
        {
            return mRect.size;
        }

        public float getWidth()
        {
            return mRect.width;
        }

        public float getHeight()
        {
            return mRect.height;
        }
        
        public Vector2 getPosition()
        {
            return mRect.position;
        }

        public void setPosition(Vector2 position)
        {
            mRect.position = position;
        }

        public void setWidth(float width)
        {
            mRect.width = width;
        }

        public void setHeight(float height)
        {
            mRect.height = height;
        }

        public void setSize(Vector2 size)
        {
            mRect.size = size;
        }

        public void setSize(float width, float height)
        {
            mRect.width = width;
            mRect.height = height;
        }
        
        public GuiFlags getFlags()
        {
            return mFlags;
        }

        public bool contains(Vector3 position)
        {
            // Only the x and y components are tested; z is ignored.
            return mRect.Contains(position);
        }
    }
}
