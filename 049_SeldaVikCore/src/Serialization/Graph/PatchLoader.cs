/*
 * Turns patch DTOs into live graph content. LoadPatch renames stored names through the version
 * renamer, suspends the patch, and builds each node with LoadNode. It then recurses into child
 * patches stored as /{id}.flp, wires the links and resumes the patch. LoadNode resolves metadata
 * and closed generic types, constructs the node, and restores /state files around applying
 * parameters and pin values. Nodes that cannot be built become InvalidNode placeholders with the
 * same id, so LoadLinks can still find them and keep their links as invalid links. ResetIds makes
 * a copy with fresh ids.
 */
using SeldaVik.Core.Engine;
using SeldaVik.Core.Serialization.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Serialization;
using SeldaVik.Core.Logging;
using SharpDX;
using SeldaVik.Core.Application;
using Zio;
using System.Diagnostics;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Core.Serialization.Graph
{
    public static class PatchLoader
    {

        /// <summary>
        /// Sets each stored parameter on the node by name, then each stored pin value. A failure on
        /// one parameter or pin is logged with the node's system name, name and category, and the
        /// loop continues with the next. Params must be non-null, while Pins may be null.
        /// </summary>
        public static void LoadParameters(this NodeDTO dto,ILogger logger,SeldaVik.Core.Model.Graph.Node n)
        {
            var converter = new StringParameterConverter();
            foreach (var para in dto.Params)
            {
                try
                {
                    n.NodeContainer.SetParameter(para.Name, para.Value);
                    // An exposed parameter is exposed on the parent patch only if the node reports
                    // a parameter with that name; otherwise the flag is dropped without a message.
                    if(para.IsExposed)
                    {
                        var ipara  = n.FindParameter(para.Name);
                        if(ipara != null)
                        {
                            n.ParentPatch.ExposeParameter(n, ipara);
                        }
                    }
                }
                catch(Exception ex)
                {
                    logger.Log(NotificationSeverity.Error,"Failed to set parameter : " + dto.SystemName + " : " + dto.Name + "-" + dto.Category);
                    logger.Log(NotificationSeverity.Error,"Parameter : " + para.Name);
                    logger.Log(NotificationSeverity.Error,ex.Message);
                }
            }
            if(dto.Pins != null)
            {
                foreach(var para in dto.Pins)
                {
                    try
                    {
                        var pin = n.FindPin(para.Name);
                        // Stored pins with no matching pin on the node are ignored.
                        if(pin != null)
                        {
                            var inputpin = pin.RawInstance as IDataSinkPinInstance;
                            // StringParameterConverter turns the stored string into a value of the
                            // pin's data type, which is then set as the pin's user value.
                            var value =  converter.Deserialize(inputpin.DataType, para.Value);
                            inputpin.SetUserValue(value);
                        }
                    }
                    catch(Exception ex)
                    {
                        logger.Log(NotificationSeverity.Error,"Failed to set pin value : " + dto.SystemName + " : " + dto.Name + "-" + dto.Category);
                        logger.Log(NotificationSeverity.Error,"Pin : " + para.Name);
                        logger.Log(NotificationSeverity.Error,ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// For each parameter the converter declares, the first stored parameter with the same name
        /// supplies its value as a string. Declared parameters with no stored match keep their
        /// current value, and stored ones the converter does not declare are ignored.
        /// </summary>
        public static void LoadLinkConverterParameters(this LinkDTO link, Project project, IConfigurableTypeConverter typeConverter)
        {
            foreach (var para in typeConverter.Parameters)
            {
                // Each converter parameter must be an INodeParameter; otherwise the cast throws.
                var realparam = (INodeParameter)para;

                var param = link.Params.Where(ptest => ptest.Name == realparam.Name).FirstOrDefault();
                if (param != null)
                {
                    try
                    {
                        realparam.SetValueAsString(param.Value);
                    }
                    catch
                    {
                         // A failed value is logged without the parameter name, and the remaining
                         // parameters are still set.
                         project.Context.LogConsole.Log(NotificationSeverity.Error, "Could not set link value");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds node groups from their stored id lists. Ids not found in the patch are dropped,
        /// and a group is created only when at least two nodes remain: ids A, B and C with B and C
        /// gone yield no group.
        /// </summary>
        public static void LoadNodeGroups(this PatchDTO dto, AbstractPatch patch)
        {
            if (dto.Groups != null)
            {
                foreach(var grp in dto.Groups)
                {
                    var nodes = new List<SeldaVik.Runtime.Graph.INode>();
                    foreach (var nid in grp.NodeIds)
                    {
                        var n = patch.FindNode(nid);
                        if (n != null)
                            nodes.Add(n);
                    }
                    if (nodes.Count > 1)
                    {
                        patch.Groups.Add(new NodeGroup(nodes));
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites stored names in place so that later lookups use current names. The system name
        /// is renamed first, so each parameter and pin name is renamed against the new system name.
        /// A null renamer leaves the DTOs unchanged.
        /// </summary>
        public static void ApplyVersionRenamer(this IEnumerable<NodeDTO> nodes, IVersionRenamer versionRenamer)
        {
            if (versionRenamer == null)
                return;

            foreach (var node in nodes)
            {
                node.SystemName = versionRenamer.GetSystemName(node.SystemName);
                // Params is enumerated without a null check, unlike Pins and ClosedTypes.
                foreach (var p in node.Params)
                    p.Name = versionRenamer.GetPinName(node.SystemName, p.Name);
                if (node.Pins != null)
                {
                    foreach (var p in node.Pins)
                        p.Name = versionRenamer.GetPinName(node.SystemName, p.Name);
                }

                if (node.ClosedTypes != null)
                {
                    for (int i = 0; i < node.ClosedTypes.Length; i++)
                        node.ClosedTypes[i] = versionRenamer.GetClosedType(node.ClosedTypes[i]);
                }
            }
        }


        /// <summary>
        /// Reads stored node state from /state/{id} with extension .txt, .bin or .state, by which
        /// interfaces the instance implements (.txt for text content and persistable objects, .bin
        /// for binary data and persistable bytes). A node can match several and then loads each file
        /// that exists.
        /// </summary>
        public static void LoadContent(this SeldaVik.Runtime.Graph.INode node, IFileSystem fileSystem)
        {
            if (node.NodeInstance is ITextSerializableContent)
            {
                var scontent = (ITextSerializableContent)node.NodeInstance;
                var filepath = "/state/" + node.Id.ToString() + ".txt";
                if (fileSystem.FileExists(filepath))
                {
                    scontent.TextContent = fileSystem.ReadAllText(filepath);
                }
            }

            if (node.NodeInstance is IBinarySerializable)
            {
                var scontent = (IBinarySerializable)node.NodeInstance;
                var filepath = "/state/" + node.Id.ToString() + ".bin";
                if (fileSystem.FileExists(filepath))
                {
                    scontent.LoadBinaryData(fileSystem.ReadAllBytes(filepath));
                }
            }

            // A persistable node (a library function's metadata, a host's compiled effect) gets
            // its saved object back as text, or its saved bytes, by LoadObject.
            if (node.NodeInstance is IPersistableNodeInstance)
            {
                var filepath = "/state/" + node.Id.ToString() + ".txt";
                if (fileSystem.FileExists(filepath))
                {
                    ((IPersistableNodeInstance)node.NodeInstance).LoadObject(fileSystem.ReadAllText(filepath));
                }
            }

            if (node.NodeInstance is IBinaryPersistableNodeInstance)
            {
                var filepath = "/state/" + node.Id.ToString() + ".bin";
                if (fileSystem.FileExists(filepath))
                {
                    ((IBinaryPersistableNodeInstance)node.NodeInstance).LoadObject(fileSystem.ReadAllBytes(filepath));
                }
            }

            // .state files hold JSON of SerializedContentType. Here they are read only for
            // instances whose ApplyPostProperties is false; the others are read by
            // LoadPostPropertyContent after parameters are set.
            if (node.NodeInstance is ISerializableContent)
            {
                var scontent = (ISerializableContent)node.NodeInstance;
                var filepath = "/state/" + node.Id.ToString() + ".state";
                if (!scontent.ApplyPostProperties && fileSystem.FileExists(filepath))
                {
                    var txt = fileSystem.ReadAllText(filepath);
                    try
                    {
                        var o = JsonConvert.DeserializeObject(txt, scontent.SerializedContentType);
                        scontent.SerializedContentObject = o;
                    }
                    catch (Exception ex)
                    {
                        // The wrapping exception carries the system name and id; LoadNode catches
                        // it and logs both its message and the inner one.
                        throw new Exception(string.Format("Error loading node state {0} : {1}", node.Metadata.SystemName, node.Id.ToString()), ex);
                    }
                }
            }
        }

        /// <summary>
        /// A second state pass, for ISerializableContent instances whose ApplyPostProperties is
        /// true, that reads the same /state/{id}.state JSON. LoadNode calls it after
        /// LoadParameters, so this content is set after the parameter values.
        /// </summary>
        public static void LoadPostPropertyContent(this SeldaVik.Runtime.Graph.INode node, IFileSystem fileSystem)
        {
            if (node.NodeInstance is ISerializableContent)
            {
                var scontent = (ISerializableContent)node.NodeInstance;
                if (scontent.ApplyPostProperties)
                {
                    var filepath = "/state/" + node.Id.ToString() + ".state";
                    if (fileSystem.FileExists(filepath))
                    {
                        var txt = fileSystem.ReadAllText(filepath);
                        try
                        {
                            var o = JsonConvert.DeserializeObject(txt, scontent.SerializedContentType);
                            scontent.SerializedContentObject = o;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(string.Format("Error loading node state {0} : {1}", node.Metadata.SystemName, node.Id.ToString()), ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one node inside parentpatch from its DTO. An unknown system name is logged and
        /// returns null, which callers turn into an InvalidNode, while a closed type that cannot be
        /// resolved throws InvalidOperationException. Errors while loading state are logged, and
        /// the node is still returned.
        /// </summary>
        public static Model.Graph.Node LoadNode(this NodeDTO dto, AbstractPatch parentpatch,  Project project, IGlobalNodeLister nodeLister,IFileSystem fs, bool applyParameters,string mergedAssemblyName)
        {
            var n = new Model.Graph.Node(new NodeCreationArgs(dto.Name, dto.X, dto.Y, dto.Id));

            if (!nodeLister.TryFindBySystemName(dto.SystemName,  out var metadata))
            {
                project.Context.LogConsole.Log(NotificationSeverity.Error, "Can't find Node: " + dto.SystemName);
                return null;
            }

            Type[] closedTypes;

            if (dto.ClosedTypes != null)
            {
                closedTypes = new Type[dto.ClosedTypes.Length];
                for (int j = 0; j < dto.ClosedTypes.Length; j++)
                {
                    var str = dto.ClosedTypes[j];
                    Type t = null;
                    // With a merged assembly, each stored type name is cut to its type part and
                    // pointed at that assembly; types from mscorlib keep their full stored name
                    // instead. For example, "Foo.Bar, FooLib" with merged name "Merged" becomes
                    // "Foo.Bar, Merged".
                    if(mergedAssemblyName != null)
                    {
                        var split = str.Split(',');
                        str = split[0].Trim();

                        if(split[1].Trim() != "mscorlib")
                        {
                            str = str + ", " + mergedAssemblyName;
                            t =  Type.GetType(str);
                            
                        }
                        else
                        {
                            t = Type.GetType(dto.ClosedTypes[j]);
                        }

                    }
                    else
                    {
                        t = Type.GetType(dto.ClosedTypes[j]);
                    }
                     
                    
                    if (t == null)
                    {
                        throw new System.InvalidOperationException("Type not found :  " + dto.ClosedTypes[j]);
                    }
                    closedTypes[j] = t;
                }
            }
            else
            {
                closedTypes = new Type[0];
            }

            // The node is constructed with FromFile as its source before anything stored is
            // applied. The order after that is LoadContent, then parameters and pin values, then
            // post-property content.
            parentpatch.ConstructNode(CommandSource.FromFile, n, new NodeInstanceCreationArguments(metadata, closedTypes, new string[0]));


            try
            {
               
                n.LoadContent(fs);
            }
            catch (Exception ex)
            {
                project.Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                if (ex.InnerException != null)
                {
                    project.Context.LogConsole.Log(NotificationSeverity.Error, ex.InnerException.Message);
                }
            }

            // With applyParameters false, stored parameters and pin values are skipped, but
            // post-property state is still loaded.
            if(applyParameters)
                dto.LoadParameters(project.Context.LogConsole,n);

                try
                {
                    n.LoadPostPropertyContent(fs);
                }
                catch (Exception ex)
                {
                    project.Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                    if (ex.InnerException != null)
                    {
                        project.Context.LogConsole.Log(NotificationSeverity.Error, ex.InnerException.Message);
                    }
                }


            n.Folded = dto.Folded;
            n.IsContentVisible = dto.IsContentVisible;

            return n;

        }


        /// <summary>
        /// Returns a clone of the DTO whose nodes and child patches get new ids, with group and
        /// link ids remapped to match. Old and new entries are paired by index, so Clone must keep
        /// their order. Group ids missing from the map stay as they are, but every link end must be
        /// a node or patch of this DTO, or the dictionary lookup throws KeyNotFoundException.
        /// </summary>
        public static PatchDTO ResetIds(this  PatchDTO dto)
        {

            PatchDTO newdto = dto.Clone();

            Dictionary<Guid, Guid> replacer = new Dictionary<Guid, Guid>();
            for (int i = 0; i < dto.Nodes.Length; i++)
            {
                var node = dto.Nodes[i];
                var cnode = newdto.Nodes[i];

                var uid = Guid.NewGuid();

                replacer[node.Id] = uid;
                cnode.Id = uid;
            }

            for (int i = 0; i < dto.Patches.Length; i++)
            {
                var node = dto.Patches[i];
                var cnode = newdto.Patches[i];

                var uid = Guid.NewGuid();

                replacer[node.Id] = uid;
                cnode.Id = uid;
            }

            foreach (var nd in newdto.Groups)
            {
                for (int i = 0; i < nd.NodeIds.Length; i++)
                {
                    if (replacer.ContainsKey(nd.NodeIds[i]))
                    {
                        nd.NodeIds[i] = replacer[nd.NodeIds[i]];
                    }
                }
            }

            foreach (var ld in newdto.Links)
            {
                ld.NodeId1 = replacer[ld.NodeId1];
                ld.NodeId2 = replacer[ld.NodeId2];
            }

            return newdto;
        }

        /// <summary>
        /// Loads a patch DTO into patch and, recursively, every child patch it lists. Names are
        /// renamed before any node is built, and nodes come before child patches. Links come last
        /// because LoadLinks needs every node or InvalidNode in place. All of this runs between
        /// patch.Suspend and patch.Resume, and the time taken is logged.
        /// </summary>
        public static void LoadPatch(this PatchDTO patchDTO, SeldaVik.Core.Model.Graph.AbstractPatch patch, Project project, IGlobalNodeLister nodeLister, IVersionRenamer versionRenamer, ILogger logger,ISystemNotification systemNotifications, IFileSystem fileSystem,string mergedAssemblyName)
        {
            var sw = Stopwatch.StartNew();
            logger.Log(NotificationSeverity.Info, "Loading patch " + patch.Id);

            patchDTO.Nodes.ApplyVersionRenamer(versionRenamer);
            patchDTO.Patches.ApplyVersionRenamer(versionRenamer);

            patch.Suspend();

            

            foreach (var node in patchDTO.Nodes)
            {
                try
                {
                    // A node that fails, whether LoadNode returns null or throws, becomes an
                    // InvalidNode with the stored id, title, position and system name, plus a
                    // notification, so its links can still be matched in LoadLinks.
                    var n = node.LoadNode(patch, project, nodeLister, fileSystem, true,mergedAssemblyName);
                    if (n != null)
                    {
                        n.NodeContainer.SetTitle(node.Title);
                    }
                    else
                    {
                        var invalidNode = new InvalidNode(node.Id, node.Title, patch, new Vector2(node.X, node.Y), node.SystemName);
                        patch.AddInvalidNode(invalidNode);

                        var notification = new Notification(NotificationSeverity.Error, node.SystemName + "not found");
                        systemNotifications.AddNotification(invalidNode, notification);
                    }
                }
                catch (Exception ex)
                {
                    var invalidNode = new InvalidNode(node.Id, node.Title, patch, new Vector2(node.X, node.Y), node.SystemName);
                    patch.AddInvalidNode(invalidNode);

                    logger.Log(NotificationSeverity.Error,  "Failed to load node :" + node.SystemName);
                    logger.Log(NotificationSeverity.Error, ex.Message);

                    var notification = new Notification(NotificationSeverity.Error, node.SystemName + "failed to load");
                    systemNotifications.AddNotification(invalidNode, notification);
                }
            }

            foreach (var node in patchDTO.Patches)
            {

                // Child patch nodes have no try/catch here, so an exception while building one or
                // reading its file reaches the caller.
                var n = node.LoadNode(patch, project, nodeLister,fileSystem,true,mergedAssemblyName);
                if (n != null)
                {
                  
                    // The child's content is read from /{node id}.flp at the file system root.
                    // SetUid gives the child patch the node's id before the recursive load, so a
                    // patch's id matches its node's id.
                    var filepath = "/" + n.Id.ToString() + ".flp";

                    var childPatchDto = PatchDTO.LoadFromString(fileSystem.ReadAllText(filepath));
                    var childPatch = (AbstractPatch)n.AsPatch.Patch;
                    childPatch.SetUid(n.Id);
                    LoadPatch(childPatchDto,childPatch, project, nodeLister, versionRenamer, logger, systemNotifications,fileSystem,mergedAssemblyName);
                    n.NodeContainer.SetTitle(node.Title);
                }
                else
                {
                    var invalidNode = new InvalidNode(node.Id, node.Title, patch, new Vector2(node.X, node.Y), node.SystemName);
                    patch.AddInvalidNode(invalidNode);

                    logger.Log(NotificationSeverity.Error,  "Failed to load patch :" + node.SystemName);

                    var notification = new Notification(NotificationSeverity.Error, node.SystemName + "failed to load");
                    systemNotifications.AddNotification(invalidNode, notification);
                }
            }

            patchDTO.LoadLinks(patch, project, versionRenamer);

            patch.Resume();

            logger.Log(NotificationSeverity.Info, string.Format("Loaded patch {0} in {1} milliseconds", patch.Id, sw.Elapsed.TotalMilliseconds));
        }


        /// <summary>
        /// Resolves each stored link against the patch. Each endpoint is looked up among valid
        /// nodes first, then among invalid nodes, and only ends on valid nodes have their pin id
        /// renamed. A link with a missing node is logged and dropped, and one with a missing or
        /// incompatible pin is kept as an InvalidLink. Any error from adding a link is logged, so
        /// the rest still load.
        /// </summary>
        public static void LoadLinks(this PatchDTO dto, IInternalPatch patch,  Project project, IVersionRenamer versionRenamer)
        {
            foreach(var link in dto.Links)
            {
                var node1 = patch.FindNode(link.NodeId1);
                var node2 = patch.FindNode(link.NodeId2);
                if(node1 == null)
                {
                    node1 = patch.FindInvalidNode(link.NodeId1);
                }
                else
                {
                    link.PinId1 = versionRenamer.GetPinName(node1.Metadata.SystemName, link.PinId1);
                }

                if(node2 == null)
                {
                    node2 = patch.FindInvalidNode(link.NodeId2);
                }
                else
                {
                    link.PinId2 = versionRenamer.GetPinName(node2.Metadata.SystemName, link.PinId2);
                }

                if (node1 == null || node2 == null)
                {
                    string log = "Invalid Link: ";

                    if (node1 == null)
                    {
                        log += "Node " + link.NodeId1.ToString() + " is null";
                    }
                    if (node2 == null)
                    {
                        log += "Node " + link.NodeId2.ToString() + " is null";
                    }
                    project.Context.LogConsole.Log(NotificationSeverity.Error, log);
                    continue;
                }

                var pin1 = node1.FindPin(link.PinId1);
                var pin2 = node2.FindPin(link.PinId2);

                // The InvalidLink keeps the stored pin ids, so the saved names are not lost.
                if(pin1 == null || pin2 == null)
                {
                    string log = "Invalid Link: ";

                    log += "Node " + link.NodeId1.ToString() +" : " + node1.Title;
                    log += "Node " + link.NodeId2.ToString() + " : " + node2.Title;

                    project.Context.LogConsole.Log(NotificationSeverity.Error, log);

                    log = " Pin1 : " + link.PinId1 + " Pin 2 " + link.PinId2;
                    project.Context.LogConsole.Log(NotificationSeverity.Error, log);

                    // Adds the title of the patch's own node when FindNode on the root patch
                    // locates it by the patch id.
                    var patchNode = project.MainGraph.RootPatch.FindNode(patch.Id);
                    if (patchNode != null)
                    {
                        log = "Patch : " + patchNode.Title;
                    }
                    
                    project.Context.LogConsole.Log(NotificationSeverity.Error,log);
                    patch.AddInvalidLink(new InvalidLink(node1, node2, link.PinId1, link.PinId2));
                    continue;
                }

                try
                {
                    // CanCreate decides whether the pins are compatible; the added link is cast to
                    // Link to reach its converter.
                    if (PatchUtilities.CanCreate(pin1, pin2, false))
                    {
                        var rlink = (Link)patch.AddLink(CommandSource.FromFile, pin1, pin2);

                        if(rlink.Converter != null && rlink.Converter is IConfigurableTypeConverter)
                        {

                            // Converter parameters are applied only when the converter is
                            // configurable and the link has stored Params.
                            if (rlink.Converter is IConfigurableTypeConverter && link.Params != null)
                            {
                                var convert = (rlink.Converter as IConfigurableTypeConverter);
                                link.LoadLinkConverterParameters(project, convert);
                            }
                        }
                    }
                    else
                    {
                        
                        patch.AddInvalidLink(new InvalidLink(node1, node2, pin1.Name, pin2.Name));

                        string log = "Invalid Link Type: ";

                        log += "Node " + link.NodeId1.ToString() + " Name:" + node1.Title + " " +  pin1.Name + " ";
                        log +=  "Node " + link.NodeId2.ToString() + " Name:" + node2.Title + " " + pin2.Name + " ";
                        project.Context.LogConsole.Log(NotificationSeverity.Error, log);
                    }
                }
                catch (Exception ex)
                {
           
                    project.Context.LogConsole.Log(NotificationSeverity.Error, ex.Message);
                }
            }
        }

    }
}
