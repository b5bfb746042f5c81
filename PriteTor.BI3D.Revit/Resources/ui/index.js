// The main window's page. It sends each user action with window.revit.execute, which the browser
// process defines, and receives the parts of the state that changed in
// window.fromRevit.updatePartialState. The action types and state keys are those of
// MainDialogReduxReducer.
(function () {
  "use strict";

  function send(type, payload) {
    window.revit.execute(payload === undefined ? { type: type } : { type: type, payload: payload });
  }

  function byId(id) {
    return document.getElementById(id);
  }

  function create(tag, text) {
    var element = document.createElement(tag);
    if (text !== undefined && text !== null) element.textContent = text;
    return element;
  }

  function setOptionValue(option, value) {
    send("SET_OPTION_VALUE", { id: option.id, value: value });
  }

  // An input for the option's type, showing its value and sending each change.
  function createOptionInput(option) {
    var input;
    switch (option.type) {
      case "boolean":
        input = create("input");
        input.type = "checkbox";
        input.checked = option.value === true;
        input.onchange = function () { setOptionValue(option, input.checked); };
        break;
      case "number":
        input = create("input");
        input.type = "number";
        input.min = option.min;
        input.max = option.max;
        input.step = option.step;
        input.value = option.value;
        input.onchange = function () { setOptionValue(option, Number(input.value)); };
        break;
      case "select":
        input = create("select");
        option.options.forEach(function (choice, index) {
          var choiceElement = create("option", choice.label);
          choiceElement.value = index;
          choiceElement.selected = choice.value === option.value;
          input.appendChild(choiceElement);
        });
        input.onchange = function () { setOptionValue(option, option.options[input.selectedIndex].value); };
        break;
      default:
        input = create("input");
        input.type = "text";
        input.value = option.value === null ? "" : option.value;
        input.onchange = function () { setOptionValue(option, input.value); };
    }
    return input;
  }

  function renderOptions(options) {
    var container = byId("options");
    container.textContent = "";
    options.forEach(function (option) {
      var row = create("div");
      row.className = "option";
      var label = create("label");
      var input = createOptionInput(option);
      if (option.type === "boolean") {
        label.appendChild(input);
        label.appendChild(document.createTextNode(" " + option.label));
      } else {
        label.appendChild(document.createTextNode(option.label + " "));
        label.appendChild(input);
      }
      row.appendChild(label);
      row.appendChild(create("small", option.description));
      container.appendChild(row);
    });
  }

  function renderDataExporters(dataExporters) {
    var list = byId("dataExporters");
    list.textContent = "";
    dataExporters.forEach(function (dataExporter) {
      var item = create("li", dataExporter.name);
      item.appendChild(create("small", dataExporter.description));
      list.appendChild(item);
    });
  }

  function renderLicense(license) {
    byId("licenseStatus").textContent = !license.valid
      ? "There is no valid licence."
      : license.trial ? "A trial licence is active." : "The licence is active.";
    byId("muid").textContent = license.muid;
    if (license.key) byId("key").value = license.key;
  }

  window.fromRevit = {
    updatePartialState: function (state) {
      if ("description" in state) byId("description").textContent = state.description;
      if ("options" in state) renderOptions(state.options);
      if ("dataExporters" in state) renderDataExporters(state.dataExporters);
      if ("license" in state) renderLicense(state.license);
      if ("message" in state) byId("message").textContent = state.message;
    }
  };

  byId("activateKey").onclick = function () { send("ACTIVATE_KEY", { key: byId("key").value.trim() }); };
  byId("startTrial").onclick = function () { send("START_TRIAL"); };
  byId("openPurchasePage").onclick = function () { send("OPEN_PURCHASE_PAGE"); };
  byId("export").onclick = function () { send("EXPORT"); };
  byId("openViewerAndExamples").onclick = function () { send("OPEN_VIEWER_AND_EXAMPLES"); };

  send("INIT");
})();
