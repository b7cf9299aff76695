#region Using Statements
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
#endregion

namespace DawnOfMan
{
    /// <summary>The Message Log is a queue of messages to be shown on screen.</summary>
    public class MessageLog : TransientSingleton<MessageLog>
    {
        private List<Message> mMessages = new List<Message>();
        private const int MaxMesages = 6;

        public MessageLog()
        {
        }

        public override void destroy()
        {
            base.destroy();

            this.mMessages = null;
        }


        public void update(float timeStep)
        {
            // While a modal panel is open, all message timers, movement and removal are frozen.
            if (!GuiManager.Instance.anyModalPanels())
            {
                // Index 0 is the newest message. Each message gets the count of non-dismissed
                // messages before it, so live panels stack without gaps while dismissed ones slide
                // out.
                int dismissedIndex = 0;
                for (int i = 0; i < this.mMessages.Count; i++)
                {
                    this.mMessages[i].update(timeStep, dismissedIndex);
                    if (!this.mMessages[i].isDismissed())
                    {
                        dismissedIndex++;
                    }
                }

                for (int i = 0; i < this.mMessages.Count; i++)
                {
                    if (this.mMessages[i].isTimeUp())
                    {
                        removeMessage(i);

                        // At most one message is removed per frame. Breaking out avoids skipping
                        // the element that shifts into index i, and any other expired messages go
                        // on later frames.
                        break;
                    }
                }
            }
        }

        /// <summary>Add a message to the message log. The messages will be shown according to their lifetime.</summary>
        /// <param name="text">A message text</param>
        /// <param name="condensedText">A condensed message text</param>
        /// <param name="actionIcon">A texture showing the action or action type</param>
        /// <param name="targetIcon">The Texture showing the target of the action, to the right of the text</param>
        /// <param name="target">When clicking on the message panel, the optional target.
        /// It can be either a string, a Vector3 or a GameObject. Vector3 focuses the camera, and GameObject also selects it.
        /// You can then perform various commands like follow, inspect...</param>
        /// <param name="flags">Usually None or Important. Important makes the message panel blink a lot,
        /// and also extends the message lifetime from MessageTime to MessageTimeImportant</param>
        public void add(string text, Texture2D actionIcon, object target = null, MessageFlags flags = MessageFlags.None)
        {
            add(text, null, actionIcon, null, target, flags);
        }

        public void add(string text, Texture2D actionIcon, Texture2D targetIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            add(text, null, actionIcon, targetIcon, target, flags);
        }

        public void add(string text, string condensedText, Texture2D actionIcon, Texture2D targetIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            // A null condensed text falls back to the full text, so Condensable matching then
            // compares full texts.
            if (condensedText == null)
            {
                condensedText = text;
            }

            for (int i = 0; i < this.mMessages.Count; i++)
            {
                Message message = this.mMessages[i];
                // Only the flags of the existing message are checked. On a match its count rises,
                // and the new icons, target and flags are dropped.
                if (message.hasAnyFlag(MessageFlags.Condensable))
                {
                    if (message.getCondensedText() == condensedText)
                    {
                        message.incRepeat();
                        return;
                    }
                }

                // A Unique message blocks new ones with the same text and action icon for as long
                // as it stays in the list, including while sliding out.
                if (message.hasAnyFlag(MessageFlags.Unique) && message.getText() == text && message.getActionIcon() == actionIcon)
                {
                    return;
                }
            }

            Message newMessage = new Message(text, condensedText, actionIcon, targetIcon, target, flags);
            this.mMessages.Insert(0, newMessage);
            newMessage.init();

            // Make sure we don't show more than max messages
            if (this.mMessages.Count > MaxMesages)
            {
                int closeToExitIndex = -1;
                float closeToExitTime = float.MaxValue;
                // Don't go past 0, because that's the last used message which has to go to sleep by itself
                for (int i = 1; i < this.mMessages.Count; i++)
                {
                    float timeLeft = this.mMessages[i].getTimeLeft();
                    if (!this.mMessages[i].isDismissed() && timeLeft < closeToExitTime)
                    {
                        closeToExitTime = timeLeft;
                        closeToExitIndex = i;
                    }
                }

                // This stays -1 when every older message is already dismissed, and then nothing
                // more is dismissed.
                if (closeToExitIndex != -1)
                {
                    this.mMessages[closeToExitIndex].dismiss();
                }
            }
        }

        public void clearTarget(object target)
        {
            for (int i = 0; i < this.mMessages.Count; i++)
            {
                // The == here compares object references. Only the same instance matches, and a
                // boxed Vector3 passed in never equals a stored one.
                if (this.mMessages[i].getTarget() == target)
                {
                    this.mMessages[i].dismiss();
                }
            }
        }

        private void removeMessage(int i)
        {
            this.mMessages[i].destroy();
            this.mMessages.RemoveAt(i);
        }
    }
}
