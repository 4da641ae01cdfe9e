/*
 * Records for one sheet the contexts placed on it and the entities that come from them, and
 * answers membership questions about both. AddContext stores each context and also adds its entity
 * class when that class has exactly one key column; AddEntity never stores the same entity twice.
 * MatchesCommand decides by place type whether a user command can appear on this sheet.
 */
using System;
using System.Collections.Generic;

namespace TalroRix.Contexer
{
    internal class VisibilityFilter
    {
        // このシート自体
        internal Frame frame;

        internal bool isActive;

        //このシート上のエンティティ
        internal readonly List<Entity> entities = new List<Entity>();

        // このシート上の表示 Context 群
        internal readonly List<Context> contexts = new List<Context>();

        internal void AddContext(Context context)
        {
            contexts.Add(context);
            // Only entity classes with exactly one key column are recorded; for example, a context
            // whose class has two key columns is stored, but its entity is not.
            if (context.EntityClass.KeyColumns.Count == 1)
            {
                AddEntity(context.EntityClass);
            }
        }

        /// <summary>
        /// エンティティを追加する。
        /// </summary>
        internal void AddEntity(Entity entity)
        {
            if (!entities.Contains(entity))
            {
                entities.Add(entity);
            }
        }



        internal bool ContainsContext(Context context)
        {
            // A null argument returns false without searching the list.
            if (context == null)
            {
                return false;
            }
            return (contexts.Contains(context));
        }

        internal bool ContainsEntity(Entity entity)
        {
            if (entity == null)
            {
                return false;
            }
            return (entities.Contains(entity));
        }
        internal bool MatchesFrame(Frame other)
        {
            // Matching uses reference identity, so an equal but separate Frame does not match.
            return object.ReferenceEquals(frame, other);
        }

        /// <summary>
        /// 渡された usercommand を表示可能にしてもいいか（このシートで表示可能か）
        /// </summary>
        internal bool MatchesCommand(UserCommand command)
        {
            UserCommand.CommandButtonPlaceType placeType = command.PlaceType;
            switch (placeType)
            {
                // Sheet commands match only when their target sheet is this very frame instance.
                case UserCommand.CommandButtonPlaceType.Sheet:
                    {
                        if (object.ReferenceEquals(frame, command.TargetSheet))
                        {
                            return true;
                        }
                        break;
                    }
                case UserCommand.CommandButtonPlaceType.Panel:
                // Panel and table commands match when either the belonging context or, failing
                // that, the target context is one placed on this sheet; every other place type
                // returns false.
                case UserCommand.CommandButtonPlaceType.Table:
                    {
                        // パネル、テーブルの場合はシートに配置してあるコンテキストのみ対象にする。
                        if (command.BelongsContext != null &&
                            contexts.Contains(command.BelongsContext))
                        {
                            return true;
                        }
                        else if (command.TargetContext != null &&
                            contexts.Contains(command.TargetContext))
                        {
                            return true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return false;
        }
    }
}
