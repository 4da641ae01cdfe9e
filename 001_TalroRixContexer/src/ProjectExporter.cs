/*
 * Writes a Project model out as tab-indented UTF-8 XML through XmlWriter. ExportProject either
 * writes six section files, each named after the project with a suffix and each wrapped in its own
 * root element carrying the project name, or one file named after AppFullPath that holds every
 * section plus revision and development time. Each private Write method emits its section's
 * elements under whatever element is currently open, so every call must sit between a root start
 * and its end. WriteContextStart opens an element that its caller must close after adding more
 * attributes and children. Entity relations are written only in the single-file form.
 */
using System;
using System.IO;
using System.Xml;

namespace TalroRix.Contexer {
    class ProjectExporter {
        /// <summary>
        /// splitFiles selects the layout; all output goes into the folder returned by
        /// GetProjectFolder.
        /// </summary>
        internal void ExportProject(Project project, bool splitFiles) {
            string folder = project.GetProjectFolder();
            XmlWriterSettings settings = new XmlWriterSettings() {
                Encoding = System.Text.Encoding.UTF8, Indent = true, IndentChars = "\t" };
            if (splitFiles) {
                // Each section file sits in its own using block, so it is flushed and closed
                // before the next one opens. Existing section files are replaced without the
                // prompt that the single-file path shows.
                using (XmlWriter enumWriter = XmlWriter.Create(Path.Combine(folder, project.Name + "_区分.xml"), settings)) {
                    enumWriter.WriteStartElement("業務アプリ");
                    enumWriter.WriteAttributeString("名称", project.Name);
                    WriteEnumerations(enumWriter, project);
                    enumWriter.WriteEndElement();
                }
                using (XmlWriter entityWriter = XmlWriter.Create(Path.Combine(folder, project.Name + "_エンティティ.xml"), settings)) {
                    entityWriter.WriteStartElement("業務アプリ");
                    entityWriter.WriteAttributeString("名称", project.Name);
                    WriteEntities(entityWriter, project);
                    entityWriter.WriteEndElement();
                }
                using (XmlWriter contextWriter = XmlWriter.Create(Path.Combine(folder, project.Name + "_コンテキスト.xml"), settings)) {
                    contextWriter.WriteStartElement("業務アプリ");
                    contextWriter.WriteAttributeString("名称", project.Name);
                    WriteContexts(contextWriter, project);
                    contextWriter.WriteEndElement();
                }
                using (XmlWriter relationWriter = XmlWriter.Create(Path.Combine(folder, project.Name + "_連携.xml"), settings)) {
                    relationWriter.WriteStartElement("業務アプリ");
                    relationWriter.WriteAttributeString("名称", project.Name);
                    WriteContextRelations(relationWriter, project);
                    relationWriter.WriteEndElement();
                }
                using (XmlWriter commandWriter = XmlWriter.Create(Path.Combine(folder, project.Name + "_コマンド.xml"), settings)) {
                    commandWriter.WriteStartElement("業務アプリ");
                    commandWriter.WriteAttributeString("名称", project.Name);
                    WriteCommands(commandWriter, project);
                    commandWriter.WriteEndElement();
                }
                using (XmlWriter sheetWriter = XmlWriter.Create(Path.Combine(folder, project.Name + "_シート.xml"), settings)) {
                    sheetWriter.WriteStartElement("業務アプリ");
                    sheetWriter.WriteAttributeString("名称", project.Name);
                    WriteSheets(sheetWriter, project);
                    sheetWriter.WriteEndElement();
                }
            } else {
                // The file name comes from AppFullPath without its extension, so "Sales.app"
                // becomes "Sales.xml", placed in the project folder.
                string baseName = Path.GetFileNameWithoutExtension(project.AppFullPath);
                string filePath = Path.Combine(folder, baseName + ".xml");
                // The user is asked only when the file already exists; answering no returns before
                // anything is written.
                if (File.Exists(filePath) && !Startup.AskYesNo((LocalizedMessage)"すでにファイルが存在します。上書きしますか?", "定義出力", "上書き")) {
                    return;
                }
                using (XmlWriter writer = XmlWriter.Create(filePath, settings)) {
                    writer.WriteStartElement("業務アプリ");
                    writer.WriteAttributeString("名称", project.Name);
                    // Revision and development minutes appear only in this single-file form.
                    writer.WriteAttributeString("リビジョン", project.Increment.ToString());
                    writer.WriteAttributeString("開発時間", project.DevelopmentMinutes.ToString());
                    // Sections are written in a fixed order: enumerations, entities, entity
                    // relations, contexts, context relations, commands and sheets.
                    WriteEnumerations(writer, project);
                    WriteEntities(writer, project);
                    WriteEntityRelations(writer, project);
                    WriteContexts(writer, project);
                    WriteContextRelations(writer, project);
                    WriteCommands(writer, project);
                    WriteSheets(writer, project);
                    writer.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Enumerations whose EnumContext is set are skipped; only standalone enumerations are
        /// exported.
        /// </summary>
        private void WriteEnumerations(XmlWriter writer, Project project) {
            foreach (Enumeration enumeration in project.enumerations) {
                if (enumeration.EnumContext == null) {
                    writer.WriteStartElement("区分");
                    writer.WriteAttributeString("ID", enumeration.Id);
                    writer.WriteAttributeString("データ型", Model.GetDataTypeKeyword(enumeration.DataType));
                    if (enumeration.Template != null) {
                        WriteTemplate(writer, enumeration.Template);
                    }
                    foreach (Enumeration.Element element in enumeration.ElementList) {
                        writer.WriteStartElement("区分項目");
                        writer.WriteAttributeString("表示名", element.Name);
                        // The element value is turned into text through Model.CastString before it
                        // is written.
                        writer.WriteAttributeString("区分値", Model.CastString(element.Value));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Adds attributes to the element that is currently open. XmlWriter accepts attributes only
        /// before any child content, so callers invoke this before writing children.
        /// </summary>
        private void WriteTemplate(XmlWriter writer, AppTemplate template) {
            writer.WriteAttributeString("テンプレート番号", template.No.ToString());
            writer.WriteAttributeString("テンプレート名", template.Name);
        }
        private void WriteEntities(XmlWriter writer, Project project) {
            foreach (Entity entity in project.EntityList) {
                writer.WriteStartElement("エンティティ");
                writer.WriteAttributeString("名前", entity.Id);
                if (entity.Template != null) {
                    WriteTemplate(writer, entity.Template);
                }
                foreach (Entity.Attribute attribute in entity.AttributeList) {
                    writer.WriteStartElement("属性");
                    writer.WriteAttributeString("属性名", attribute.Id);
                    writer.WriteAttributeString("データ型", Model.GetDataTypeKeyword(attribute.DataType));
                    // When an attribute carries a Relation, its Id and the far-end entity and
                    // attribute Ids are written inline. Those far ends are dereferenced with no
                    // null check, so such a relation needs both set.
                    Entity.Relation relation = attribute.Relation;
                    if (relation != null) {
                        writer.WriteAttributeString("連結ID", relation.Id);
                        writer.WriteAttributeString("連結先", relation.AwayEntity.Id);
                        writer.WriteAttributeString("連結属性", relation.AwayAttribute.Id);
                    }
                    // Boolean flags are written only when true; an absent attribute means false.
                    if (attribute.IsTemplate) {
                        writer.WriteAttributeString("テンプレート", "true");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        private void WriteEntityRelations(XmlWriter writer, Project project) {
            foreach (Entity.Relation relation in project.EntityRelationList) {
                writer.WriteStartElement("連結");
                writer.WriteAttributeString("ID", relation.Id);
                if (relation.AffectEdit) {
                    writer.WriteAttributeString("連結先キー修正", "true");
                }
                if (relation.RestrictDelete) {
                    writer.WriteAttributeString("削除時連結維持", "true");
                }
                if (relation.KeepChain) {
                    writer.WriteAttributeString("連結維持", "true");
                }
                if (relation.IsTemplate) {
                    writer.WriteAttributeString("テンプレート", "true");
                }
                // The home end writes the entity and then the attribute, and the away end writes
                // them the other way round. A missing attribute becomes an empty string, and a
                // missing entity becomes null through GetId.
                writer.WriteStartElement("連結元");
                writer.WriteAttributeString("エンティティ", GetId(relation.HomeEntity));
                writer.WriteAttributeString("属性", relation.HomeAttribute == null ? "" : relation.HomeAttribute.Id);
                writer.WriteEndElement();
                writer.WriteStartElement("連結先");
                writer.WriteAttributeString("属性", relation.AwayAttribute == null ? "" : relation.AwayAttribute.Id);
                writer.WriteAttributeString("エンティティ", GetId(relation.AwayEntity));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
        /// <summary>
        /// Returns the declaration's Id, or null when no declaration is given, so callers can pass
        /// optional references directly.
        /// </summary>
        private string GetId(IContexerDeclaration declaration) {
            if (declaration != null) {
                return declaration.Id;
            }
            return null;
        }
        private void WriteContexts(XmlWriter writer, Project project) {
            // Panels are written first, then connect contexts, then intermediary contexts, each in
            // the order GetSortedContextList returns.
            foreach (Context panel in project.GetSortedContextList(Context.UseType.Panel)) {
                WriteContextStart(writer, panel);
                // Only the first frame that contains the panel supplies the sheet and menu
                // attributes. If no frame contains it, both attributes are omitted.
                foreach (Frame frame in project.FrameList) {
                    if (frame.Contains(panel)) {
                        writer.WriteAttributeString("シート", frame.Id);
                        writer.WriteAttributeString("メニュー", frame.GroupName);
                        break;
                    }
                }
                // Extended panels also record the Ids of their axis context and content context,
                // either of which may be null.
                if (panel.IsExtended) {
                    writer.WriteAttributeString("見出しコンテキスト", GetId(panel.ExtendInfo.AxisContext));
                    writer.WriteAttributeString("展開内容コンテキスト", GetId(panel.ExtendInfo.ContentContext));
                }
                WriteProperties(writer, panel);
                writer.WriteEndElement();
            }
            foreach (Context connect in project.GetSortedContextList(Context.UseType.Connect)) {
                WriteContextStart(writer, connect);
                // The connection's name and persistence name are written only when a connection is
                // set.
                if (connect.Connection != null) {
                    writer.WriteAttributeString("入出力先", connect.Connection.Name);
                    writer.WriteAttributeString("入出力方法", connect.Connection.PersistenceName);
                }
                WriteProperties(writer, connect);
                writer.WriteEndElement();
            }
            foreach (Context intermediary in project.GetSortedContextList(Context.UseType.Intermediary)) {
                WriteContextStart(writer, intermediary);
                WriteProperties(writer, intermediary);
                writer.WriteEndElement();
            }
        }
        /// <summary>
        /// Leaves the context element open. The caller adds any type-specific attributes, then
        /// calls WriteProperties, then WriteEndElement.
        /// </summary>
        private void WriteContextStart(XmlWriter writer, Context context) {
            writer.WriteStartElement("コンテキスト");
            writer.WriteAttributeString("ID", context.Id);
            writer.WriteAttributeString("エンティティ", context.EntityClass.Id);
            writer.WriteAttributeString("種類", Context.ToDisplayName(context.ContextType));
            // A marker attribute is added only for enumeration contexts.
            if (context.IsEnumerationContext) {
                writer.WriteAttributeString("区分", "〇");
            }
            if (context.Template != null) {
                WriteTemplate(writer, context.Template);
            }
        }
        /// <summary>
        /// Writes one child element per property. The attribute, enumeration, condition, formula
        /// and template parts are each omitted when null, empty or false.
        /// </summary>
        private void WriteProperties(XmlWriter writer, Context context) {
            foreach (Context.Property property in context.PropertyList) {
                writer.WriteStartElement("項目");
                writer.WriteAttributeString("項目名", property.Id);
                writer.WriteAttributeString("表示名", property.DisplayName);
                if (property.Attribute != null) {
                    writer.WriteAttributeString("属性名", property.Attribute.Id);
                }
                writer.WriteAttributeString("データ型", Model.GetDataTypeKeyword(property.DataType));
                if (property.Enumeration != null) {
                    writer.WriteAttributeString("区分名", property.Enumeration.Id);
                }
                if (!string.IsNullOrEmpty(property.ConditionText)) {
                    writer.WriteAttributeString("初期値", property.ConditionText);
                }
                if (!string.IsNullOrEmpty(property.FormulaText)) {
                    writer.WriteAttributeString("計算式", property.FormulaText);
                }
                if (property.IsTemplate) {
                    writer.WriteAttributeString("テンプレート", "true");
                }
                writer.WriteEndElement();
            }
        }
        private void WriteContextRelations(XmlWriter writer, Project project) {
            foreach (Context.Relation relation in project.contextRelations) {
                writer.WriteStartElement("連携");
                writer.WriteAttributeString("ID", relation.Id);
                writer.WriteAttributeString("連携種別", Context.Relation.RelationTypeLabel(relation.RelationType));
                // A missing home or away context passes null as the attribute value.
                writer.WriteAttributeString("連携元コンテキスト", relation.HomeContext == null ? null : relation.HomeContext.Id);
                writer.WriteAttributeString("連携先コンテキスト", relation.AwayContext == null ? null : relation.AwayContext.Id);
                // The as-casts depend on RelationType matching the concrete subclass.
                // Transcription relations write a flag when FlagA is set, and Selection relations
                // write one when IsStructureEdit is set.
                if (relation.RelationType == Context.Relation.RelationTypes.Transcription) {
                    if ((relation as Context.TranscriptRelation).FlagA) {
                        writer.WriteAttributeString("マージ", "True");
                    }
                } else if (relation.RelationType == Context.Relation.RelationTypes.Selection && (relation as Context.SelectRelation).IsStructureEdit) {
                    writer.WriteAttributeString("親子編集", "True");
                }
                if (relation.IsCopied) {
                    writer.WriteAttributeString("集計", "True");
                }
                if (relation.IsFiltered) {
                    writer.WriteAttributeString("連携元選択行のみ", "True");
                }
                if (relation.IsCleared) {
                    writer.WriteAttributeString("連携先選択行のみ", "True");
                }
                // Key correspondences come first as one child each, then value correspondences. A
                // missing end becomes an empty string, and the expression is written only when it
                // is non-empty.
                foreach (Context.Relation.Correspondence key in relation.KeyCorrespondences) {
                    writer.WriteStartElement("条件");
                    writer.WriteAttributeString("連携元項目", key.Home == null ? "" : key.Home.Id);
                    writer.WriteAttributeString("連携先項目", key.Away == null ? "" : key.Away.Id);
                    writer.WriteEndElement();
                }
                foreach (Context.Relation.Correspondence value in relation.ValueCorrespondences) {
                    writer.WriteStartElement("転記内容");
                    writer.WriteAttributeString("連携元項目", value.Home == null ? "" : value.Home.Id);
                    writer.WriteAttributeString("連携先項目", value.Away == null ? "" : value.Away.Id);
                    if (!string.IsNullOrEmpty(value.ValueExpr)) {
                        writer.WriteAttributeString("式", value.ValueExpr);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
        /// <summary>
        /// System commands are skipped; only user-defined commands are exported.
        /// </summary>
        private void WriteCommands(XmlWriter writer, Project project) {
            foreach (UserCommand command in project.userCommands) {
                if (!command.IsSystemCommand) {
                    writer.WriteStartElement("コマンド");
                    writer.WriteAttributeString("ID", command.Id);
                    if (command.TargetSheet != null) {
                        writer.WriteAttributeString("シート", command.TargetSheet.Id);
                    }
                    if (command.TargetContext != null) {
                        writer.WriteAttributeString("パネル", command.TargetContext.Id);
                    }
                    writer.WriteAttributeString("タイミング", command.TriggerDisplayName);
                    writer.WriteAttributeString("説明", command.Description);
                    if (command.Template != null) {
                        WriteTemplate(writer, command.Template);
                    }
                    foreach (UserAction action in command.ActionList) {
                        writer.WriteStartElement("アクション");
                        writer.WriteAttributeString("種別", action.Info.DisplayName);
                        // Modifier is always written, even when it is null or empty.
                        writer.WriteAttributeString("対象", action.Modifier);
                        // Parameters 0 to 2 are read in turn, and each null one is omitted. If
                        // only parameter 0 returns text, a single argument attribute is written.
                        string parameter1 = action.GetParameterString(0);
                        if (parameter1 != null) {
                            writer.WriteAttributeString("引数1", parameter1);
                        }
                        string parameter2 = action.GetParameterString(1);
                        if (parameter2 != null) {
                            writer.WriteAttributeString("引数2", parameter2);
                        }
                        string parameter3 = action.GetParameterString(2);
                        if (parameter3 != null) {
                            writer.WriteAttributeString("引数3", parameter3);
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }
        /// <summary>
        /// Virtual frames are not exported as sheets.
        /// </summary>
        private void WriteSheets(XmlWriter writer, Project project) {
            foreach (Frame frame in project.FrameList) {
                if (!frame.IsVirtual) {
                    writer.WriteStartElement("シート");
                    writer.WriteAttributeString("ID", frame.Id);
                    writer.WriteAttributeString("タイトル", frame.Title);
                    writer.WriteAttributeString("メニュー名", frame.GroupName);
                    if (frame.Template != null) {
                        WriteTemplate(writer, frame.Template);
                    }
                    // The context list is rebuilt with false just before it is enumerated. Each
                    // context then becomes a child element holding only its Id.
                    frame.RebuildContextList(false);
                    foreach (Context context in frame.ContextList) {
                        writer.WriteStartElement("パネル");
                        writer.WriteAttributeString("コンテキスト", context.Id);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }
    }
}
